// Stand-in for Plugin.Media (Xam.Plugin.Media) abstractions: the media interface, its options and the file a photo is saved to.
using System;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
	/// <summary>
	/// Only Small exists here; Plugin.Media also has Medium, Large, Full, Custom and
	/// MaxWidthHeight.
	/// </summary>
	public enum PhotoSize { Small }

	public interface IMedia
	{
		Task<bool> Initialize();
		bool IsCameraAvailable { get; }
		bool IsTakePhotoSupported { get; }
		bool IsPickPhotoSupported { get; }
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
		Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
	}

	public class StoreMediaOptions
	{
		public string Directory { get; set; }
	}

	public class StoreCameraMediaOptions : StoreMediaOptions
	{
		public bool SaveToAlbum { get; set; }
		public PhotoSize PhotoSize { get; set; }
		public int CompressionQuality { get; set; } = 100;
	}

	public class PickMediaOptions
	{
		public bool SaveMetaData { get; set; } = true;
		public PhotoSize PhotoSize { get; set; }
		public int CompressionQuality { get; set; } = 100;
	}

	public class MediaFile : IDisposable
	{
		public MediaFile(string path) { Path = path; }

		public string Path { get; }

		public void Dispose() { }
	}
}
