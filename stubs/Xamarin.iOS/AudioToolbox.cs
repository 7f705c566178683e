// Stand-in for Xamarin.iOS AudioToolbox.SystemSound: sounds from a file in the bundle; playing makes no sound.
using System;
using System.IO;

namespace AudioToolbox
{
	public class SystemSound : IDisposable
	{
		SystemSound(string path) { Path = path; }
		public string Path { get; }

		public static SystemSound FromFile(string filename)
		{
			var path = System.IO.Path.IsPathRooted(filename) ? filename : System.IO.Path.Combine(Foundation.NSBundle.MainBundle.BundlePath, filename);
			return File.Exists(path) ? new SystemSound(path) : null;
		}

		public void PlayAlertSound() { }
		public void Dispose() { }
	}
}
