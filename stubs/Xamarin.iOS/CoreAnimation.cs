// Stand-in for Xamarin.iOS CoreAnimation: CALayer as a bag of settable properties; rendering draws nothing.
using System;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	public class CALayer : NSObject
	{
		public nfloat CornerRadius { get; set; }
		public bool MasksToBounds { get; set; }
		public CGColor ShadowColor { get; set; }
		public CGSize ShadowOffset { get; set; }
		public float ShadowOpacity { get; set; }
		public nfloat ShadowRadius { get; set; }
		/// <summary>
		/// iOS renders the layer and its sublayers into the context here; this stub leaves the
		/// context untouched.
		/// </summary>
		public void RenderInContext(CGContext ctx) { }
	}
}
