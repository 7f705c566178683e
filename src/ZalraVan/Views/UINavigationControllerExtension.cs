using UIKit;

namespace ZalraVan.Views
{
	public static class UINavigationControllerExtension
	{

		/// <summary>
		/// Pushs the controller with transition.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="controllerToPush">Controller to push.</param>
		/// <param name="transition">Transition.</param>
		public static void PushControllerWithTransition(this UINavigationController target, UIViewController controllerToPush, UIViewAnimationOptions transition){
			// The push is not animated, so only the given transition on the navigation view is
			// seen, lasting 0.75 seconds.
			UIView.Transition (target.View, 0.75, transition, delegate {
				target.PushViewController (controllerToPush, false);
			},null);
		}

		/// <summary>
		/// Pops the controller with transition.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="transition">Transition.</param>
		public static void PopControllerWithTransition(this UINavigationController target, UIViewAnimationOptions transition){
			UIView.Transition (target.View, 0.75, transition, delegate {
				// Same as the push: no built-in pop animation, only the 0.75-second transition.
				target.PopViewController (false);
			},null);
		}
	}
}
