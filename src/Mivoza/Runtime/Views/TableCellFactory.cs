/*
 * Gets a table cell of type T by reusing a queued cell with the given identifier, or else by
 * loading the named nib and taking its first top-level object.
 */
using System;
using UIKit;
using Foundation;
using ObjCRuntime;


namespace Mivoza.Runtime.Views
{
    public class TableCellFactory<T> where T : UIKit.UITableViewCell
    {
        private string cellId;
        private string nibName;
        public TableCellFactory(string cellId, string nibName)
        {
            this.cellId = cellId;
            this.nibName = nibName;
        }

        public T GetCell(UITableView tableView)
        {
            T cell = tableView.DequeueReusableCell(cellId) as T;
            if (cell == null)
            {
                cell = Activator.CreateInstance<T>();
                // The new T instance is passed as the nib's owner. The object at index 0 is
                // wrapped as a managed object and cast with "as", so the result is null if that
                // object is not a T.
                cell = ObjCRuntime.Runtime.GetNSObject(NSBundle.MainBundle.LoadNib(nibName, cell, null).ValueAt(0)) as T;
            }
            return cell;
        }
    }
}
