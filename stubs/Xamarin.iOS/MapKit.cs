// Stand-in for Xamarin.iOS MapKit: a map view that draws nothing, so nothing reads back its annotations, centre or region and it keeps none.
using CoreLocation;
using Foundation;
using UIKit;

namespace MapKit
{
	public struct MKCoordinateSpan
	{
		public double LatitudeDelta;
		public double LongitudeDelta;
		public MKCoordinateSpan(double latitudeDelta, double longitudeDelta) { LatitudeDelta = latitudeDelta; LongitudeDelta = longitudeDelta; }
	}

	public struct MKCoordinateRegion
	{
		public CLLocationCoordinate2D Center;
		public MKCoordinateSpan Span;
		public MKCoordinateRegion(CLLocationCoordinate2D center, MKCoordinateSpan span) { Center = center; Span = span; }
	}

	public interface IMKAnnotation
	{
		CLLocationCoordinate2D Coordinate { get; }
	}

	public abstract class MKAnnotation : NSObject, IMKAnnotation
	{
		public abstract CLLocationCoordinate2D Coordinate { get; }
	}

	public abstract class MKShape : MKAnnotation
	{
		public virtual string Title { get; set; }
		public virtual string Subtitle { get; set; }
	}

	public class MKPointAnnotation : MKShape
	{
		/// <summary>
		/// With no setter or initializer this is always the default coordinate, latitude and
		/// longitude 0, whereas MapKit's point annotation returns the coordinate it was given.
		/// </summary>
		public override CLLocationCoordinate2D Coordinate { get; }
	}

	public class MKMapView : UIView
	{
		public bool ShowsUserLocation { get; set; }

		public void AddAnnotation(IMKAnnotation annotation) { }
		public void SetCenterCoordinate(CLLocationCoordinate2D coordinate, bool animated) { }
		public void SetRegion(MKCoordinateRegion region, bool animated) { }
	}
}
