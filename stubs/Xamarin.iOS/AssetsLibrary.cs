// Stand-in for Xamarin.iOS AssetsLibrary: a photo library held in memory; every call completes at once.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AssetsLibrary
{
	[Flags]
	public enum ALAssetsGroupType : uint { Library = 1, Album = 2, Event = 4, Faces = 8, SavedPhotos = 16, All = 0xFFFFFFFF }

	public delegate void ALAssetsLibraryGroupsEnumerationResultsDelegate(ALAssetsGroup group, ref bool stop);

	public class ALAsset : NSObject
	{
		internal NSUrl Url;
		internal NSData Data;
		public bool Editable => true;

		public void SetImageData(NSData imageData, NSDictionary metadata, Action<NSUrl, NSError> completionBlock)
		{
			Data = imageData;
			completionBlock?.Invoke(Url, null);
		}
	}

	public class ALAssetsGroup : NSObject
	{
		internal readonly List<ALAsset> Assets = new List<ALAsset>();
		internal ALAssetsGroup(string name) { Name = new NSString(name); }
		public NSString Name { get; }
		public bool AddAsset(ALAsset asset)
		{
			if (!Assets.Contains(asset)) Assets.Add(asset);
			return true;
		}
	}

	public class ALAssetsLibrary : NSObject
	{
		static readonly List<ALAssetsGroup> groups = new List<ALAssetsGroup>();
		static readonly List<ALAsset> assets = new List<ALAsset>();

		public void AddAssetsGroupAlbum(string name, Action<ALAssetsGroup> resultBlock, Action<NSError> failureBlock)
		{
			ALAssetsGroup g;
			lock (groups)
			{
				if (groups.Any(x => x.Name.ToString() == name)) g = null;
				else groups.Add(g = new ALAssetsGroup(name));
			}
			resultBlock?.Invoke(g);
		}

		/// <summary>
		/// The types argument is ignored and every album is passed, whereas iOS passes only groups
		/// of the requested types.
		/// </summary>
		public void Enumerate(ALAssetsGroupType types, ALAssetsLibraryGroupsEnumerationResultsDelegate enumerationBlock, Action<NSError> failureBlock)
		{
			ALAssetsGroup[] all;
			lock (groups) all = groups.ToArray();
			bool stop = false;
			foreach (var g in all)
			{
				enumerationBlock(g, ref stop);
				if (stop) return;
			}
			enumerationBlock(null, ref stop);
		}

		public void AssetForUrl(NSUrl assetUrl, Action<ALAsset> resultBlock, Action<NSError> failureBlock)
		{
			ALAsset a;
			lock (assets) a = assets.FirstOrDefault(x => x.Url.AbsoluteString == assetUrl.AbsoluteString);
			resultBlock?.Invoke(a);
		}

		public void WriteImageToSavedPhotosAlbum(CGImage imageData, NSDictionary metadata, Action<NSUrl, NSError> completionBlock)
		{
			// Metadata is dropped here; iOS saves it with the photo.
			var a = new ALAsset { Data = imageData.Image.AsPNG() };
			lock (assets)
			{
				assets.Add(a);
				a.Url = new NSUrl("assets-library://asset/asset.PNG?id=" + assets.Count + "&ext=PNG");
			}
			completionBlock?.Invoke(a.Url, null);
		}
	}
}
