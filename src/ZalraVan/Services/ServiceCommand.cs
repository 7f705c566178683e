/*
 * Describes how HessianWrapper should route one remote call under XCS: its action, an optional
 * queue, a time-to-live and a timeout for that call. Each static member builds a new instance, so
 * changing a returned command never affects the next one.
 */
using System;

namespace ZalraVan.Services
{

	public class ServiceCommand
	{
		/// <summary>
		/// HessianWrapper treats InvokeAsync the same way as Invoke.
		/// </summary>
		public enum Action { Enqueue, Invoke, Send, InvokeAsync}

		/// <summary>
		/// The time to wait on pulling the server response that is specific to
		/// the method being called, overriding the timeout specified for the class.
		/// </summary>
		/// <value>The timeout seconds.</value>
		public int TimeoutSeconds { get; set; }

		public Action ServiceAction {get;set;}
		/// <summary>
		/// For Enqueue this is added to the per-device queue name; null or empty uses the device
		/// queue itself.
		/// </summary>
		public string QueueName{ get; set;}
		public ServerRequestQueueConfig ServerRequestQueueConfig{ get; set;}
		/// <summary>
		/// A value of 0 or less makes the deliverer wrapper use DefaultXcsTtl.
		/// </summary>
		public int Ttl{ get; set;}

		public static ServiceCommand Send
		{
			get
			{
				return new ServiceCommand {ServiceAction = Action.Send};
			}
		}

		public static ServiceCommand Enqueue
		{
			get
			{
				return new ServiceCommand {ServiceAction = Action.Enqueue};
			}
		}

		public static ServiceCommand EnqueueWith(string queueName)
		{
			return new ServiceCommand {ServiceAction = Action.Enqueue, QueueName = queueName};
		}

		public static ServiceCommand Invoke
		{
			get
			{
				return new ServiceCommand {ServiceAction = Action.Invoke};
			}
		}

		public static ServiceCommand InvokeWithTimeout(int timeoutSeconds)
		{
			// A timeoutSeconds of 0 or less leaves the wrapper's timeout as it is.
			return new ServiceCommand {ServiceAction = Action.Invoke, TimeoutSeconds = timeoutSeconds};
		}

		public static ServiceCommand InvokeAsync
		{
			get
			{
				return new ServiceCommand {ServiceAction = Action.InvokeAsync};
			}
		}

		public static ServiceCommand InvokeAsyncOnQueue(string queueName)
		{
			return new ServiceCommand {ServiceAction = Action.InvokeAsync, QueueName = queueName};
		}
	}

	public class ServerRequestQueueConfig{
		public	int		MaxSendAttempts{ get; set; }
		public	bool RemoveAfterRetries { get; set; }
		public	int DaysToLive { get; set; }
		public	int NextMessageDelayMillseconds { get; set; }
		public	bool ReplaceExisting { get; set; }
	}

}
