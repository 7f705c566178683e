/*
 * Holds an image's string data, its file paths and a sent-to-server flag.
 */
namespace ZalraVan.Core.MT
{
	public class Base64Image
	{
		public int ImageId {
			get;
			set;
		}

		public string Image {
			get;
			set;
		}

		public bool SentToServer {
			get;
			set;
		}

		public string FilePath {
			get;
			set;
		}

		public string AlbumFilePath {
			get;
			set;
		}
		
	}
}
