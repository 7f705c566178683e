// Stand-in for Plugin.Media (CrossMedia): camera and photo library without a device. A photo comes only from a test's or run's
// QueuePhoto; taking or picking one saves it as IMG_<time>.jpg under the Personal folder (in the options' Directory, or "temp")
// and prints `camera: <path>`; with none queued the user cancelled (null, `camera: cancelled`).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
	public static class CrossMedia
	{
		static readonly ConcurrentQueue<byte[]> photos = new ConcurrentQueue<byte[]>();

		public static IMedia Current { get; } = new Media();

		// Stand-in only: the photo (JPEG or PNG bytes) the user will take or pick next.
		public static void QueuePhoto(byte[] photo) => photos.Enqueue(photo);

		class Media : IMedia
		{
			public Task<bool> Initialize() => Task.FromResult(true);
			public bool IsCameraAvailable => true;
			public bool IsTakePhotoSupported => true;
			public bool IsPickPhotoSupported => true;

			public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Next(options.Directory));
			public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Next(null));

			static MediaFile Next(string directory)
			{
				if (!photos.TryDequeue(out var photo))
				{
					Console.WriteLine("camera: cancelled");
					return null;
				}
				var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), directory ?? "temp");
				Directory.CreateDirectory(dir);
				var name = "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
				var path = Path.Combine(dir, name + ".jpg");
				for (int i = 1; File.Exists(path); i++) path = Path.Combine(dir, name + "_" + i + ".jpg");
				File.WriteAllBytes(path, photo);
				Console.WriteLine("camera: " + path);
				return new MediaFile(path);
			}
		}
	}
}
