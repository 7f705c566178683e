/*
 * Starts the whole app the way the host does and checks which first screen it shows in three
 * setups. The setups are a reachable server, a server setting with no port, and a copied bin
 * folder with no Settings.bundle files plus an empty home folder. The first test also checks the
 * workflow, the device connection state and both database files, then waits for the server to
 * record the device's ping.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ObveTra.Sdk.iOS;
using UIKit;
using Xunit;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Tests
{
	// The program starts as the host starts it.
	public class AppTests
	{
		[Fact]
		public void StartedAgainstTheServerItShowsTheLogOnScreen()
		{
			// App.Start hands back the server object whose Pings the last line polls.
			var server = App.Start();

			var login = Assert.IsType<ZalraVanNavigationController>(App.StartRoot);
			Assert.IsType<LoginDialogController>(App.OnMain(() => login.TopViewController));
			Assert.NotNull(AppDelegate.WorkFlow);
			Assert.Equal(ConnStates.Connected, (ConnStates)DTDevices.SharedDevice.Connstate);
			var app = (AppDelegate)UIApplication.SharedApplication.Delegate;
			Assert.True(File.Exists(app.ZalraVanDatabasePath) && File.Exists(app.MivozaDatabasePath));
			// The device pings the server once the network is found.
			ServiceTests.WaitFor(server, () => server.Pings.ContainsKey("ZV-DEVICE-01"));
		}

		[Fact]
		public void StartedWithAServerWithoutAPortItShowsTheLogOnScreen()
		{
			App.Fresh();
			// The current server setting is saved first and written back in the finally block, so
			// later tests still see the usual server even when the assertion throws.
			var server = ZalraVan.Settings.IOS.Settings.Server;
			Refractored.Xam.Settings.CrossSettings.Current.AddOrUpdateValue("server", "http://localhost");
			try
			{
				Assert.Equal(LogOnJobTests.LogOnScreen, App.StartAgain());
			}
			finally
			{
				Refractored.Xam.Settings.CrossSettings.Current.AddOrUpdateValue("server", server);
			}
		}

		[Fact]
		public void WithoutSettingsOrDefaultsItShowsNoSuchSettingsController()
		{
			// The GUID in N format gives each run its own temp folder, so File.Copy, which throws
			// on an existing target, never meets files from an earlier run.
			var output = Path.Combine(Path.GetTempPath(), "zalravan-app-" + Guid.NewGuid().ToString("N"));
			var home = Path.Combine(output, "home");
			var bin = Path.Combine(output, "bin");
			// Every file under the test's base directory is copied except paths containing
			// Settings.bundle, so the launched program finds neither settings nor their defaults.
			foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories).Where(f => !f.Contains("Settings.bundle")))
			{
				var to = Path.Combine(bin, Path.GetRelativePath(AppContext.BaseDirectory, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to);
			}
			Directory.CreateDirectory(home);

			try
			{
				// The callback returns the screen text unchanged, so the assertion compares the
				// whole screen line.
				Assert.Equal("screen: root NoSuchSettingsController \"Settings Required\"", App.Launch(bin, home, (program, screen) => screen));
			}
			finally
			{
				// The recursive delete removes the copied tree even when the launch or the
				// assertion fails.
				Directory.Delete(output, true);
			}
		}
	}
}
