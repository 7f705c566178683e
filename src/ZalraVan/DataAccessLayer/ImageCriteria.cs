/*
 * Criteria for querying stored Base64Image rows by owner, file path or album file path. Each
 * method adds an equality condition and returns the same object, so they can be chained.
 */
using Catnap.Citeria.Conditions;
using ZalraVan.Core.MT;

namespace ZalraVan.DataAccessLayer
{
	public class ImageCriteria :  Criteria<Base64Image>
	{
		public ImageCriteria ByOwnerUid (string ownerUid)
		{
			base.Equal ("OwnerUid", ownerUid);
			return this;
		}
		public ImageCriteria ByFilePath (string filePath)
		{
			base.Equal ("FilePath", filePath);
			return this;
		}
		public ImageCriteria ByAlbumFilePath (string albumFilePath)
		{
			base.Equal ("AlbumFilePath", albumFilePath);
			return this;
		}
	}
}
