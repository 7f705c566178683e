/*
 * Table cell, registered with the Objective-C runtime under "QueueTableCellView", that shows one
 * queue record in two text views loaded from a nib. The first text view shows the record
 * identifier and queue name; the second shows the type name up to its first dot. The text views
 * are styled only on the first bind, and the PropertiesSet flag tracks this, so a reused cell
 * keeps its styling and only gets new text.
 */
using System;
using Foundation;
using UIKit;
using Mivoza.Runtime.DataAccessLayer;

namespace Mivoza.Runtime.Views
{
    [Foundation.Register("QueueTableCellView")]
    public class QueueTableCellView : UITableViewCell
    {
        public QueueTableCellView()
        {
        }

        public QueueTableCellView(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Starts false for each new cell instance and is set by SetProperties, so the styling runs
        /// once per instance even though the table reuses cells.
        /// </summary>
        private bool PropertiesSet;

        public void BindDataToCell(ServerUpdateQueueRecord qItem)
        {
            if (!PropertiesSet)
            {
                SetProperties();
            }
            // For example, identifier 42 in queue "Sync" shows as "42 Sync".
            QueueNameTextView.Text = string.Format("{0} {1}", qItem.ServerUpdateQueueRecordId, qItem.QueueName);
            // Takes the text before the first dot; for example, a TypeName of
            // "Orders.UpdateCommand" shows as "Orders".
            QueueArgsTextView.Text = qItem.TypeName.Substring(0, qItem.TypeName.IndexOf("."));
        }

        void SetProperties() 
        {
            QueueNameTextView.BackgroundColor = UIColor.White;
            QueueNameTextView.Hidden = false;
            QueueNameTextView.Font = UIFont.FromName("Helvetica", 14f);
            QueueNameTextView.ScrollEnabled = true;
            QueueArgsTextView.BackgroundColor = UIColor.White;
            QueueArgsTextView.Hidden = false;
            QueueArgsTextView.Font = UIFont.FromName("Helvetica", 14f);
            QueueArgsTextView.ScrollEnabled = true;
            PropertiesSet = true;
        }

        #region -- Designer Outlets --
        /// <summary>
        /// The Outlet attributes let the nib loader connect these properties to the views in the
        /// nib.
        /// </summary>
        [Outlet]
        UITextView QueueArgsTextView { get; set; }

        [Outlet]
        UITextView QueueNameTextView { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks let this run more than once
        /// without touching a released view.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (QueueArgsTextView != null)
            {
                QueueArgsTextView.Dispose();
                QueueArgsTextView = null;
            }
            if (QueueNameTextView != null)
            {
                QueueNameTextView.Dispose();
                QueueNameTextView = null;
            }
        }
        #endregion -- Designer Outlets --
    }
}
