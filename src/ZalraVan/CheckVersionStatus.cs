/*
 * Reports whether a newer build has been published, and reads the running app's version numbers
 * from its Info.plist. The one-argument check downloads a property-list manifest and takes the
 * first entry of its items array. It compares that entry's metadata bundle-version against the
 * local CFBundleVersion. The parameterless overload always answers false.
 */
using System;
using Foundation;
using Mivoza.Runtime.Logging;

namespace ZalraVan
{
	public static class CheckVersionStatus
	{
		public static bool IsUpDateAvailable ()
		{
			return false;
		}

		public static bool IsUpDateAvailable (string ServerURL)
		{
			bool updateAvailable = false;
			NSUrl url = new NSUrl(ServerURL);
			try
			{
				// Loads the URL's contents as a property list. An empty items array makes the [0]
				// index below throw, and a missing bundle-version makes Compare throw. Both are
				// caught, logged and reported as no update.
				NSDictionary manifest = new NSDictionary(url);
				if (manifest != null)
				{
					NSArray items = (NSArray)manifest.ObjectForKey(new NSString("items"));
					if (items == null)
						return false;

					NSDictionary firstItem = NSArray.FromArray<NSDictionary>(items)[0];
					if (firstItem == null)
						return false;

					NSDictionary metadata = (NSDictionary)firstItem.ObjectForKey(new NSString("metadata"));
					if (metadata == null)
						return false;

					NSString serverVersion = (NSString)metadata.ObjectForKey(new NSString("bundle-version"));
					NSString currentVersion = (NSString)NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CFBundleVersion"));
					// NumericSearch compares runs of digits as numbers, so a server value of 1.10
					// against a local 1.9 gives Descending and returns true.
					updateAvailable = serverVersion.Compare(currentVersion, NSStringCompareOptions.NumericSearch) == NSComparisonResult.Descending;
				}
			}
			catch (Exception ex)
			{
				Log.LogErrorStr("Error trying to check for update.", ex);
			}
			return updateAvailable;
		}

		public static string GetCurrentVersion ()
		{
			return ((NSString)NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CFBundleShortVersionString"))).ToString();
		}

		public static string GetCurrentBuildVersion ()
		{
			return ((NSString)NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CFBundleVersion"))).ToString();
		}
	}
}
