/*
 * Saves a captured photo to the device library and files it in a named album. It asks the library
 * to create the album, and if no album comes back it searches the existing albums by name while
 * the photo is being written. A ManualResetEventSlim ties the two together: the write callback
 * waits on it before adding the asset, so the album search has finished, found or not. Afterwards
 * the original asset gets empty image data written over it, if it is editable.
 */
using Mivoza.Runtime.Logging;
using System;
using UIKit;
using AssetsLibrary;
using System.Threading;
using Foundation;


namespace ZalraVan.Core.MT
{
	/// <summary>
	///  class for managing saving of images
	/// </summary>
	public static class PhotoManager 
	{

		public static void SavePhoto (UIImage PhotoImage, NSDictionary sourceMeta)
		{

			ALAssetsLibrary library = new ALAssetsLibrary ();
			library.AddAssetsGroupAlbum ("Zalravan", album => {
				// Starts signalled when the album came back directly, so the later Wait does not
				// block; otherwise the search sets it.
				var searchFinishedEvent = new ManualResetEventSlim (album != null);
				if (album == null) {
					library.Enumerate(ALAssetsGroupType.Album, (ALAssetsGroup g, ref bool stop) => {
						if (g != null && (String)g.Name == "Zalravan") {
							album = g;;
							stop = true;
							searchFinishedEvent.Set();
						} else if (g == null) {
							// A null group marks the end of the enumeration, so the wait is
							// released even when no album matched.
							searchFinishedEvent.Set();
						}
					}, findAlbumError => {
						Log.LogWarn("Problem finding Zalravan album: " + findAlbumError.LocalizedDescription);
						searchFinishedEvent.Set();
					});
				}

				try {
					library.WriteImageToSavedPhotosAlbum (PhotoImage.CGImage, sourceMeta, (assetUrl, savePhotoError) => {
						if (savePhotoError != null) {
							Log.LogError ("Error saving photo");
							return;
						}
						library.AssetForUrl (assetUrl, asset => {
							searchFinishedEvent.Wait ();
							if (album != null)
								album.AddAsset (asset);
							// Fetches the asset again and, only when it is editable, replaces its
							// data with empty data and metadata; failures here are only logged.
							library.AssetForUrl (assetUrl, origAssest => {
								if (origAssest != null && origAssest.Editable) {
									origAssest.SetImageData (new NSData (), new NSDictionary (), 
                                         (origAssetUrl, removePhotoError) => {
										if (removePhotoError != null) {
											Log.LogWarn ("Problem removing photo from cameral roll"); 
										}
									});
								}
							}, findOrigError => {
								//do nothing
							});
							Log.LogInfo ("SAVED TO assetUrl:" + assetUrl);
						}, assetForUrlError => {
							Log.LogError("Could not find saved photo: "+assetForUrlError.LocalizedDescription);
						});
					});
				} catch (Exception e) {
					Log.LogError (e);
					var av = new UIAlertView ("Problem Saving Image", "A problem has occurred trying to save the photo." +
                        "Please ensure there is enough room on the camera" +
                        "(you may need to delete some photos) and try again.", null, "OK", null);
					av.Show ();
				}
			}, addAlbumError => {
				Log.LogError ("Error creating album");
			});
		}
	}
}
