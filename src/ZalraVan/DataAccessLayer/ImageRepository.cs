/*
 * Stores Base64Image records and keeps the image files referenced by their FilePath in step with
 * them. Each public entry point opens its own unit of work, except the overloads that take an
 * existing IUnitOfWork and let the caller group several calls. Saving or deleting a record also
 * deletes the image file on disk that it leaves behind. Image data is returned as a base64 string,
 * read from the file when a path is set and from the stored Image column otherwise. The
 * SentToServer and SavedOnServer flags are read and written with direct SQL on the Images table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Catnap;
using Foundation;
using System.Net.Mime;
using UIKit;
using Mivoza.Runtime.Logging;
using System.Runtime.InteropServices;
using ZalraVan.Core.MT;

namespace ZalraVan.DataAccessLayer
{
	public class ImageRepository
	{
		public static void Save(Base64Image image)
		{
			using (var uow = UnitOfWork.Start())
			{
				// Only rows that already exist (positive ImageId) can have an old file to clean
				// up; new images skip this lookup.
				if (image.ImageId > 0)
				{
					string originalFilePath = GetFilePath(image.ImageId, uow);
					if (!string.IsNullOrEmpty (originalFilePath)) {
						// If the path has changed, the old file is deleted before the record is
						// saved, so the old file is gone even if the save that follows fails.
						if (originalFilePath != image.FilePath) {
							ImageRepository.DeleteImageFile (originalFilePath);
						}
					}
				}
				uow.Session.SaveOrUpdate(image);
			}
		}

		public static void Delete(int imageId)
		{
			using (var uow = UnitOfWork.Start())
			{
				Delete(imageId, uow);
			}
		}

		/// <summary>
		/// The file is deleted before the row. A row with no file path just skips the file step.
		/// </summary>
		public static void Delete(int imageId, IUnitOfWork uow)
		{
			ImageRepository.DeleteImageFile (GetFilePath (imageId, uow));
			uow.Session.Delete<Base64Image>(imageId);
		}

		public static bool Exists(string imageAlbumFilePath)
		{
			using (var uow = UnitOfWork.Start())
			{
				var criteria = new ImageCriteria ().ByAlbumFilePath (imageAlbumFilePath);
				// Every matching row is loaded; only whether the list is empty matters.
				var list = (List<Base64Image>)uow.Session.List<Base64Image>(criteria);
				return list != null && list.Count > 0;
			}
		}

		private static string GetFilePath(int imageId, IUnitOfWork uow)
		{
			var command = new Catnap.DbCommandSpec ()
				.SetCommandText ("SELECT FilePath FROM Images WHERE ImageId = @ImageId")
				.AddParameter (ImageId => imageId);
			// Runs on UnitOfWork.Current rather than the uow parameter, so it depends on a unit of
			// work being active when it is called.
			var result = UnitOfWork.Current.Session.ExecuteScalar (command);
			if (result != null) {
				// A non-string column value yields null through `as`, which callers treat the same
				// as no path.
				return result as string;
			}
			return null;
		}

		private static void DeleteImageFile(string path)
		{
			// An empty path or a missing file is ignored, so deleting a record whose file is
			// already gone does not throw.
			if (!string.IsNullOrEmpty (path)) {
				if (File.Exists (path)) {
					File.Delete (path);
				}
			}
		}

		public static Base64Image Get(int imageId)
		{
			using (var uow = UnitOfWork.Start())
			{
				return Get (imageId, uow);
			}
		}

		public static Base64Image Get(int imageId, IUnitOfWork uow)
		{
			return uow.Session.Get<Base64Image> (imageId);
		}

		/// <summary>
		/// Prefers the file on disk when FilePath is set; otherwise returns the base64 string
		/// stored in the Image column as it is.
		/// </summary>
		public static string GetImageData(int imageId)
		{
			var image = ImageRepository.Get (imageId);
			if (!string.IsNullOrEmpty (image.FilePath)) {
				return GetImageData (image);
			}
			return image.Image;
		}

		public static string GetImageData(Base64Image image)
		{
			// The null-conditional means a null image, or one without a path, returns null rather
			// than throwing.
			if (!string.IsNullOrEmpty (image?.FilePath)) {
				using (NSData nsData = NSData.FromFile (image.FilePath)) {
					try {
						// convert to base64 encoded string
						byte [] byteArray = new byte [nsData.Length];
						// Copies the native buffer into a managed array of the same length;
						// Convert.ToInt32 throws for data of 2 GB or more, which the catch below
						// logs before returning null.
						Marshal.Copy (nsData.Bytes, byteArray, 0, Convert.ToInt32 (nsData.Length));
						return Convert.ToBase64String (byteArray, 0, byteArray.Length);
					}
					catch(Exception ex) {
						Log.LogErrorStr ("Failed to convert image to base64 string", ex);
					}
				}
			}

			return null;
		}

		public static bool ImageSent(int imageId)
		{
			using (var uow = UnitOfWork.Start ()) {
				// Selects 1 only when the row exists with SentToServer set, so a missing row or an
				// unset flag both give a null scalar and a false result.
				var command = new Catnap.DbCommandSpec ()
					.SetCommandText ("SELECT 1 FROM Images WHERE ImageId = @ImageId AND SentToServer = 1 LIMIT 1")
					.AddParameter (ImageId => imageId);
				var result = UnitOfWork.Current.Session.ExecuteScalar (command);
				if (result != null) {
					return Convert.ToBoolean(result);
				}
			}
			return false;
		}

		public static void SetSentToServer(int imageId, bool sent)
		{
			using (var uow = UnitOfWork.Start ()) {
				var command = new Catnap.DbCommandSpec ()
					.SetCommandText ("UPDATE Images SET SentToServer = @Sent WHERE ImageId = @ImageId")
					.AddParameter (ImageId => imageId)
					.AddParameter (Sent => sent);
				// Updates the flag only; it affects zero rows when the ImageId does not exist and
				// reports nothing back.
				UnitOfWork.Current.Session.ExecuteNonQuery (command);
			}
		}

		public static bool ImageSavedOnServer(int imageId)
		{
			using (var uow = UnitOfWork.Start ()) {
				// Same pattern as ImageSent, against the SavedOnServer column.
				var command = new Catnap.DbCommandSpec ()
					.SetCommandText ("SELECT 1 FROM Images WHERE ImageId = @ImageId AND SavedOnServer = 1 LIMIT 1")
					.AddParameter (ImageId => imageId);
				var result = UnitOfWork.Current.Session.ExecuteScalar (command);
				if (result != null) {
					return Convert.ToBoolean(result);
				}
			}
			return false;
		}

		public static void SetSavedOnServer(int imageId, bool saved)
		{
			using (var uow = UnitOfWork.Start ()) {
				var command = new Catnap.DbCommandSpec ()
					.SetCommandText ("UPDATE Images SET SavedOnServer = @Saved WHERE ImageId = @ImageId")
					.AddParameter (ImageId => imageId)
					.AddParameter (Saved => saved);
				UnitOfWork.Current.Session.ExecuteNonQuery (command);
			}
		}
	}
}
