using System;
using UIKit;

namespace ZalraVan
{
    public static class UIViewExtensions
    {
        /// <summary>
        /// The slide menu container holding this controller as its content or its shown menu, or null.
        /// </summary>
        public static SlideMenuController SlideMenuController(this UIViewController viewController)
        {
            // Starts at the parent, so a container calling this on itself finds an outer
            // container, not itself; with nesting the nearest one wins.
            for (var parent = viewController.ParentViewController; parent != null; parent = parent.ParentViewController)
            {
                var slideMenuController = parent as SlideMenuController;
                if (slideMenuController != null)
                    return slideMenuController;
            }
            return null;
        }

        /// <summary>
        /// The first responder in the view's subtree (the view itself included), or null.
        /// </summary>
        public static UIView FindFirstResponder(this UIView view)
        {
            if (view.IsFirstResponder)
                return view;
            // Depth-first in Subviews order; the first match found is returned and the rest are
            // not searched.
            foreach (var subview in view.Subviews)
            {
                var firstResponder = subview.FindFirstResponder();
                if (firstResponder != null)
                    return firstResponder;
            }
            return null;
        }

        /// <summary>
        /// The nearest superview of the given type, looking no further up than stopAt.
        /// </summary>
        public static UIView FindSuperviewOfType(this UIView view, UIView stopAt, Type type)
        {
            var superview = view.Superview;
            if (superview == null)
                return null;
            // The type test runs before the stopAt test, so stopAt itself is returned when it has
            // the type; nothing above stopAt is ever checked.
            if (type.IsInstanceOfType(superview))
                return superview;
            return superview == stopAt ? null : superview.FindSuperviewOfType(stopAt, type);
        }
    }
}
