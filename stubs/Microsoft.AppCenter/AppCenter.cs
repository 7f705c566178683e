// Stand-in for Microsoft.AppCenter (AppCenter, Analytics, Crashes): no network, nothing is sent or started. The install id is one
// Guid per process; the crash callbacks are kept but never called, as no crash is reported (none in the last session either).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		static readonly Guid installId = Guid.NewGuid();

		public static void Start(string appSecret, params Type[] services) { }

		public static Task<Guid?> GetInstallIdAsync() => Task.FromResult<Guid?>(installId);

		public static void SetCustomProperties(CustomProperties customProperties) { }
	}

	public class CustomProperties
	{
		public CustomProperties Set(string key, string value) => this;
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
	public enum UserConfirmation { DontSend, Send, AlwaysSend }

	public delegate bool ShouldAwaitUserConfirmationCallback();
	public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

	public class ErrorReport { }

	public class ErrorAttachmentLog
	{
		public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new ErrorAttachmentLog();
	}

	public class FailedToSendErrorReportEventArgs : EventArgs
	{
		public object Exception { get; set; }
	}

	public class Crashes
	{
		public static ShouldAwaitUserConfirmationCallback ShouldAwaitUserConfirmation { get; set; }
		public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

#pragma warning disable CS0067 // nothing is sent, so no report ever fails to send
		public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;
#pragma warning restore CS0067

		public static void NotifyUserConfirmation(UserConfirmation userConfirmation) { }

		public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(false);
	}
}
