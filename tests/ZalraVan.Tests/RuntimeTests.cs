/*
 * Exercises the persisted server-update queue and the log through a test task. RecordingTask notes
 * each run in a static list and takes its result from a swappable delegate. The tests toggle
 * NetworkReachability.Offline, check the queue's database records through Saved and poll with
 * WaitFor. The list, the delegate and the offline flag are all static, so the constructor and
 * Dispose reset them around every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mivoza.Runtime.DataAccessLayer;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using SystemConfiguration;
using Xunit;

namespace ZalraVan.Tests
{
	// A server update as the app's TaskQueue classes are: its arguments are persisted and it is rebuilt from them.
	public class RecordingTask : ServerUpdateQueue
	{
		/// <summary>
		/// Shared by every instance and by the queue's worker thread, which is why Task locks it
		/// before adding.
		/// </summary>
		public static readonly List<string> Runs = new List<string>();
		/// <summary>
		/// Decides each run's result from its argument; the retry test makes it return false so
		/// every attempt fails.
		/// </summary>
		public static Func<string, bool> Answer = _ => true;

		public RecordingTask(string name, int maxSendAttempts) : base(name, maxSendAttempts)
		{
			QueueName = "Test-" + name;
			MaxSendAttempts = maxSendAttempts;
		}

		protected override bool Task()
		{
			lock (Runs) Runs.Add((string)Args[0]);
			return Answer((string)Args[0]);
		}
	}

	public class RuntimeTests : IDisposable
	{
		public RuntimeTests()
		{
			// Drops records an earlier test left, so Saved sees only this test's tasks.
			TestServer.EmptyQueue();
			try { NetworkUtility.Instance.Initialise(new Uri("http://localhost:1/")); }
			catch (InvalidOperationException) { }
			RecordingTask.Runs.Clear();
			RecordingTask.Answer = _ => true;
		}

		public void Dispose()
		{
			NetworkReachability.Offline = false;
		}

		static bool Saved(string name)
		{
			return ServerUpdateQueueRepository.Find().Any(r => r.QueueName == "Test-" + name);
		}

		static void WaitFor(Func<bool> condition)
		{
			// Polls every 50 ms for up to App.Limit seconds; the final assert turns a timeout into
			// a failure instead of a silent return.
			for (var until = DateTime.Now.AddSeconds(App.Limit); DateTime.Now < until && !condition();)
				Thread.Sleep(50);
			Assert.True(condition());
		}

		[Fact]
		public void QueuedTaskIsSavedThenRunsWhenTheNetworkIsUp()
		{
			NetworkReachability.Offline = true;
			new RecordingTask("offline", 5).Enqueue();
			// The 300 ms give the queue time to pick the task up; while offline it must neither
			// run the task nor drop its record.
			Thread.Sleep(300);
			Assert.Empty(RecordingTask.Runs);
			Assert.True(Saved("offline"));

			NetworkReachability.Offline = false;
			WaitFor(() => !Saved("offline"));
			Assert.Equal(new[] { "offline" }, RecordingTask.Runs);
		}

		[Fact]
		public void FailingTaskIsRetriedUpToItsLimitAndStaysInTheDatabase()
		{
			RecordingTask.Answer = _ => false;
			new RecordingTask("failing", 2).Enqueue();
			WaitFor(() => RecordingTask.Runs.Count == 2 && ServerUpdateQueue.GetQueueCount("Test-failing") == 0);
			// With a limit of 2, once both attempts have run and the in-memory queue is empty, the
			// extra 2.5 s show that no third attempt follows.
			Thread.Sleep(2500);
			Assert.Equal(2, RecordingTask.Runs.Count);
			Assert.True(Saved("failing"));
		}

		[Fact]
		public void TaskIsRecoveredFromTheDatabaseAfterARestart()
		{
			NetworkReachability.Offline = true;
			new RecordingTask("recovered", 5).Enqueue();

			ServerUpdateQueue.RecoverTasks();
			// A restarted process has no processor of the last one: the stopped one is given time to find the network down and end.
			System.Threading.Thread.Sleep(1000);
			NetworkReachability.Offline = false;

			WaitFor(() => !Saved("recovered"));
			// Exactly one "recovered" entry shows that the recovered copy and the earlier
			// processor did not both run it.
			Assert.Single(RecordingTask.Runs, "recovered");
		}

		[Fact]
		public void LogWritesItsFileAndKeepsThePreviousRunsAsTheOldLog()
		{
			Log.Initialise("LOGTEST");
			Log.LogWarn("first run", new InvalidOperationException("boom"));
			Assert.Contains("boom", Log.GetLogFileText());

			Log.Initialise("LOGTEST");
			Log.LogError("second run");
			Assert.True(Log.OldLogExists());
			Assert.Contains("first run", Log.GetOldLogFileText());
			Assert.DoesNotContain("first run", Log.GetLogFileText());

			Log.DeleteLogFile();
			Assert.Equal(string.Empty, Log.GetLogFileText());
		}
	}
}
