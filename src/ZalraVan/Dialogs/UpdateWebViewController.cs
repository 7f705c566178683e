/*
 * Shows the web page at the given URL in a web view that fills the controller's view. The page
 * request starts only once the view has loaded, under the title Application Update.
 */
using Foundation;
using UIKit;

namespace ZalraVan.Dialogs
{
    /// <summary>
    /// Opens the application update page.
    /// </summary>
    public class UpdateWebViewController : UIViewController
    {
        readonly NSUrl url;

        public UpdateWebViewController(NSUrl url)
        {
            this.url = url;
            Title = "Application Update";
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            var webView = new UIWebView(View.Bounds);
            View.AddSubview(webView);
            webView.LoadRequest(new NSUrlRequest(url));
        }
    }
}
