/*
 * Captures a signature and a signer name, optionally shown under a list of dockets. The
 * constructor builds the signature pad and the Done button, and ViewDidLoad places the pad inside
 * SignatureParentView and wires the name field. ViewWillAppear restores the name, sizes the docket
 * table, moves the signature area beneath it and sets the scroll height. Callers read Signature
 * (null while the pad is blank), Name, and the Done button. Keyboard observers and the Clear
 * button handler are added on appear and removed on disappear, so the two calls must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using UIKit;
using Xamarin.Controls;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using Mivoza.Runtime.Logging;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Actions;


namespace ZalraVan.Views
{
    [Register("SignatureViewController")]
    public class SignatureViewController : BaseViewController
    {

        #region Fields
        /// <summary>
        /// Created in the constructor, before the view loads, then added to SignatureParentView in
        /// ViewDidLoad.
        /// </summary>
        SignaturePadView signatureView;
        /// <summary>
        /// Holds the last image rendered by the Signature getter; Clear disposes it and sets it to
        /// null.
        /// </summary>
        UIImage signature;
        UIBarButtonItem done;
        /// <summary>
        /// Kept in step with NameTF by ShouldReturn and the text-change observer, and written back
        /// into the field on every ViewWillAppear so the name survives the view reappearing.
        /// </summary>
        string name;
        EventHandler BtnClearTouchUpInside;
        #endregion

        #region Properties
        /// <summary>
        /// Returns the same button that ViewDidLoad places on the right of the navigation bar. No
        /// action is attached to it here, so callers hook their own handler to it.
        /// </summary>
        public UIBarButtonItem Done
        {
            get { return done; }
            set { done = value; }
        }

        /// <summary>
        /// The getter re-renders from the pad on every read and caches the result, so a value
        /// passed to the setter is replaced by the next read unless the pad is blank.
        /// </summary>
        public UIImage Signature
        {
            get
            {
                if (signatureView.IsBlank) return null;
                signature = signatureView.GetImage();
                return signature;
            }
            set { signature = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// When this is null or empty, the docket table is removed and the signature area moves to
        /// the top.
        /// </summary>
        public List <Docket> Dockets { get; set; }

		/// <summary>
		/// When this is null or empty, the section label shows "Signature" instead.
		/// </summary>
		public string SignatureSectionTitle { get; set; }

        /// <summary>
        /// This is only read when Dockets is non-empty, and it must be non-null then, because the
        /// home check dereferences it.
        /// </summary>
        public LocationWithDockets Location { get; set; }

        #endregion

        public SignatureViewController()
            : base("SignatureViewController",null)
        {
            //init view

            var frame = new CoreGraphics.CGRect(0, 45,320, 180);
            // The pad gets a fixed 320 by 180 frame at y = 45 in SignatureParentView's
            // coordinates.
            this.signatureView = new SignaturePadView(frame);
            this.signatureView.BackgroundColor = UIColor.FromRGB(225, 225, 225);


            //init nav
            this.Title = "Please Sign Inside Box";
            this.done = new UIBarButtonItem();
            this.done.Title = "Done";
            this.done.Style = UIBarButtonItemStyle.Done;
        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            //IOS7 BHV: don't select under nav bar
            if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
                EdgesForExtendedLayout = UIRectEdge.None;


            this.SignatureParentView.Add(signatureView);

            this.NameTF.ReturnKeyType = UIReturnKeyType.Done;
            // Pressing return stores the text and dismisses the keyboard.
            this.NameTF.ShouldReturn = a =>
            {
                this.name = this.NameTF.Text;
                this.NameTF.ResignFirstResponder();
                return true;
            };
            // Only the text before the edit is measured. Edits are allowed while it is shorter
            // than 100 characters, and every edit is refused once it reaches 100.
            this.NameTF.ShouldChangeCharacters = (a, b, c) =>
            {
                return this.NameTF.Text.Length < 100;
            };
            this.NameTF.AutocapitalizationType = UITextAutocapitalizationType.Words;

            // This catches every change as it is typed, so Name is current even if the user never
            // presses return.
            Foundation.NSNotificationCenter.DefaultCenter.AddObserver(UITextField.TextFieldTextDidChangeNotification, (notification) =>
            {
                if (this.NameTF == notification.Object)
                {
                    this.name = this.NameTF.Text;
                }
            });

            NavigationItem.RightBarButtonItem = this.done;


            // The handler is created once so the same instance can be added in ViewWillAppear and
            // removed in ViewWillDisappear.
            this.BtnClearTouchUpInside = (sender, e) =>
            {
                this.signatureView.Clear();
            };
        }

        /// <summary>
        /// Returns the bottom edge of the signature area, which is only correct after
        /// SetDocketsTable has moved it.
        /// </summary>
        private nfloat calculateViewHeight()
        {
            return this.SignatureParentView.Frame.Y + this.SignatureParentView.Frame.Height;
        }

        void SetDocketsTable()
        {
            // A null Dockets makes the lifted comparison false, so null takes the same branch as
            // an empty list.
            if (this.Dockets?.Count > 0)
            {
                UITableViewSource dataSource;

                // Set different data source if currently at home
                if (Location.Location.IsHome())
                {
                    // At a home location the table uses the to-pay data source; anywhere else it
                    // uses the simple docket source.
                    dataSource = new DocketsToPayTableDataSource(this.Dockets, false, null, UITableViewCellStyle.Value1, true);
                }
                else
                {
                    dataSource = new DocketSimpleTableDataSource(this.Dockets, false, null, UITableViewCellStyle.Value1, true);
                }

                this.DocketTable.Source = dataSource;
                this.DocketTable.ScrollEnabled = false;
                this.DocketTable.RowHeight = 44;

				// The table is sized to show every row without scrolling. For example, a 30-point
				// header with 3 dockets at 44 points gives 30 + 3 × 44 = 162 points.
				var docketTableViewHeight = this.DocketTable.SectionHeaderHeight + (nfloat)this.Dockets.Count * this.DocketTable.RowHeight;
                var docketTableViewFrame = this.DocketTable.Frame;
                docketTableViewFrame.Height = docketTableViewHeight;
                this.DocketTable.Frame = docketTableViewFrame;

                // The signature area starts exactly at the bottom of the resized table.
                var parentViewFrame = this.SignatureParentView.Frame;
                parentViewFrame.Y = this.DocketTable.Frame.Y + this.DocketTable.Frame.Height;
                this.SignatureParentView.Frame = parentViewFrame;
            }
            else
            {
                // With no dockets, the table is taken out of the view and the signature area moves
                // to y = 0.
                this.DocketTable.RemoveFromSuperview();
                var parentViewFrame = this.SignatureParentView.Frame;
                parentViewFrame.Y = 0;
                this.SignatureParentView.Frame = parentViewFrame;
            }
        }

        public override void ViewWillAppear(bool animated)
        {
            base.ViewWillAppear(animated);

            RegisterForKeyboardNotifications();
            // Restores the stored name, since the field's text is reset when the view reloads.
            this.NameTF.Text = this.name;
            this.BtnClear.TouchUpInside += BtnClearTouchUpInside;

            // This must run before the content size below, which reads the signature area's new
            // position.
            this.SetDocketsTable();

			if (string.IsNullOrEmpty(this.SignatureSectionTitle)) {
				this.SignatureSectionLabel.Text = "Signature";	
            } else {
				this.SignatureSectionLabel.Text = this.SignatureSectionTitle;
            }



            // A width of 0 leaves only vertical scrolling. The height reaches the bottom of the
            // signature area.
            CoreGraphics.CGSize size = new CoreGraphics.CGSize(0, this.calculateViewHeight());
            this.ScrollView.ContentSize = size;
        }

        /// <summary>
        /// Releases the outlets after the view unloads, which the null checks in ViewWillDisappear
        /// and Clear account for.
        /// </summary>
        public override void ViewDidUnload()
        {
            base.ViewDidUnload();

            // Clear any references to subviews of the main view in order to
            // allow the Garbage Collector to collect them sooner.

            ReleaseDesignerOutlets();
        }

        public override void ViewWillDisappear(bool animated)
        {
            base.ViewWillDisappear(animated);
            UnregisterKeyboardNotifications();

            if (this.BtnClear != null)
            {
                this.BtnClear.TouchUpInside -= BtnClearTouchUpInside;
            }
        }

        public void Clear()
        {
            // Clear only acts on the main thread; a call from any other thread does nothing.
            if (NSThread.Current.IsMainThread)
            {
                this.signatureView.Clear();

                // The cached image is disposed, so the next Signature read renders a fresh one
                // from the now-blank pad and returns null.
                if (this.signature != null)
                {
                    this.signature.Dispose();
                    this.signature = null;
                }

                if (this.NameTF != null)
                {
                    this.NameTF.Text = "";
                }
            }
        }

        #region keyboard
        /// <summary>
        /// These tokens are returned by AddObserver and are the handles needed to remove the
        /// observers.
        /// </summary>
        NSObject _keyboardObserverWillShow;
        NSObject _keyboardObserverWillHide;

        /// <summary>
        /// Called on every ViewWillAppear, so each registration is matched by the removal in
        /// ViewWillDisappear.
        /// </summary>
        protected virtual void RegisterForKeyboardNotifications()
        {
            _keyboardObserverWillShow = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillShowNotification, KeyboardWillShowNotification);
            _keyboardObserverWillHide = NSNotificationCenter.DefaultCenter.AddObserver(UIKeyboard.WillHideNotification, KeyboardWillHideNotification);
        }
        protected virtual void UnregisterKeyboardNotifications()
        {
            if (_keyboardObserverWillShow != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillShow);
            }
            if (_keyboardObserverWillHide != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_keyboardObserverWillHide);
            }
        }

        protected virtual UIView KeyboardGetActiveView()
        {
            return View.FindFirstResponder();
        }

        /// <summary>
        /// Pads the bottom of the enclosing scroll view by the keyboard height. If the focused
        /// control's frame, converted to this view's coordinates, is not fully inside the area
        /// above the keyboard, it scrolls until the control's bottom meets that area's bottom.
        /// </summary>
        protected virtual void KeyboardWillShowNotification(NSNotification notification)
        {
            UIView activeView = KeyboardGetActiveView();
            if (activeView == null)
                return;

            // Nothing is adjusted unless the focused control sits inside a scroll view within this
            // view.
            var scrollView = activeView.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;
            if (scrollView == null)
                return;

            //Keyboard is partially visible, we need to resize contents to allow scrolling to content hiden under the keyboard.            
            CoreGraphics.CGRect keyboardFrame = UIKeyboard.BoundsFromNotification(notification);
            var contentInsets = new UIEdgeInsets(0.0f, 0.0f, keyboardFrame.Size.Height, 0.0f);

            // Set inset to make scroll area smaller (reducing potentially useless scrolling)
            scrollView.ContentInset = contentInsets;
            scrollView.ScrollIndicatorInsets = contentInsets;

            //allow scrolling to current responder if it's not visible

            //current responder visible area
            var visibleContentRect = new CoreGraphics.CGRect(
                View.Frame.Location,
                new CoreGraphics.CGSize(View.Frame.Width, View.Frame.Size.Height - keyboardFrame.Size.Height)
            );

            //get active control frame recalculated for main view
            var relativeFrame = activeView.Superview.ConvertRectToView(activeView.Frame, View);

            //check that active responder is not in visibile rectange
            if (!visibleContentRect.Contains(relativeFrame))
            {
                //we need to scroll scroll view in order to get it visible

                //calculate how far we need to scroll
                //we should scroll until "activeView.Bottom" == "container.VisibleBottom"

                CoreGraphics.CGPoint scrollPoint = new CoreGraphics.CGPoint(0.0f, (relativeFrame.Location.Y + relativeFrame.Height + scrollView.ContentOffset.Y) - visibleContentRect.Height);

                // For example, a 568-point view with a 216-point keyboard leaves 352 visible
                // points. A field at y = 400 with a height of 30 and a current offset of 0 gives
                // an offset of 400 + 30 + 0 − 352 = 78.
                scrollView.SetContentOffset(scrollPoint, true);
            }
        }

        /// <summary>
        /// Resets the insets to zero over the keyboard's own animation duration, leaving the
        /// content offset where it was.
        /// </summary>
        protected virtual void KeyboardWillHideNotification(NSNotification notification)
        {
            UIView activeView = KeyboardGetActiveView();
            if (activeView == null)
                return;

            var scrollView = activeView.FindSuperviewOfType(View, typeof(UIScrollView)) as UIScrollView;
            if (scrollView == null)
                return;

            //restore scrollview size
            double duration = UIKeyboard.AnimationDurationFromNotification(notification);

            var contentInsets = new UIEdgeInsets(0.0f, 0.0f, 0.0f, 0.0f);

            UIView.Animate(duration, () =>
            {
                scrollView.ContentInset = contentInsets;
                scrollView.ScrollIndicatorInsets = contentInsets;
            });
        }

        #endregion

        #region outlets

        [Outlet]
        UIButton BtnClear { get; set; }

        [Outlet]
        UITableView DocketTable { get; set; }

        [Outlet]
        UITextField NameTF { get; set; }

        [Outlet]
        UIView NameView { get; set; }

        [Outlet]
        UIScrollView ScrollView { get; set; }

        [Outlet]
        UIView SignatureParentView { get; set; }

        [Outlet]
        UILabel SignatureSectionLabel { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null, so later null checks treat it as gone.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BtnClear != null)
            {
                BtnClear.Dispose();
                BtnClear = null;
            }

            if (NameTF != null)
            {
                NameTF.Dispose();
                NameTF = null;
            }

            if (ScrollView != null)
            {
                ScrollView.Dispose();
                ScrollView = null;
            }

            if (DocketTable != null)
            {
                DocketTable.Dispose();
                DocketTable = null;
            }

            if (SignatureParentView != null)
            {
                SignatureParentView.Dispose();
                SignatureParentView = null;
            }

            if (NameView != null)
            {
                NameView.Dispose();
                NameView = null;
            }

            if (SignatureSectionLabel != null)
            {
                SignatureSectionLabel.Dispose();
                SignatureSectionLabel = null;
            }
        }

        #endregion
    }
}
