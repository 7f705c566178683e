/*
 * Mivoza's cell factory in this namespace, with both arguments passed on unchanged.
 */
namespace ZalraVan
{
	public class TableCellFactory<T> : Mivoza.Runtime.Views.TableCellFactory<T> where T : UIKit.UITableViewCell
	{
		public TableCellFactory (string cellId, string nibName) : base (cellId, nibName)
		{
		}
	}
}
