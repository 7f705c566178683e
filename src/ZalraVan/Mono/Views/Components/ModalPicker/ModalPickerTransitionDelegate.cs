using Foundation;
using UIKit;

namespace ZalraVan.Mono.Views.Components.ModalPicker
{
	/// <summary>
	/// Presents the modal picker over its parent (the slide-up animation is iOS's part).
	/// </summary>
	public class ModalPickerTransitionDelegate : NSObject, IUIViewControllerTransitioningDelegate
	{
	}
}
