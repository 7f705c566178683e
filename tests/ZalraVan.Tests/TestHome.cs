using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The app keeps global state (databases, settings, queues, one UIApplication): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalraVan.Tests
{
	// Every test run gets its own home folder, as an app gets its own sandbox: Documents holds the databases and logs,
	// Library/Preferences the user defaults.
	static class TestHome
	{
		/// <summary>
		/// A fresh folder per run keeps databases and settings from earlier runs out.
		/// </summary>
		public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zalravan-tests-" + Guid.NewGuid().ToString("N"));

		[ModuleInitializer]
		internal static void Init()
		{
			Directory.CreateDirectory(System.IO.Path.Combine(Path, "Documents"));
			// Set in the module initializer, before any test code starts the app.
			Environment.SetEnvironmentVariable("HOME", Path);
		}
	}
}
