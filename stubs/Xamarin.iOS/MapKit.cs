// Stand-in for Xamarin.iOS MapKit: a map view that keeps its annotations, centre and region; nothing is drawn.
using System;
using System.Collections.Generic;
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
		public override CLLocationCoordinate2D Coordinate { get; }
	}

	public class MKMapView : UIView
	{
		readonly List<IMKAnnotation> annotations = new List<IMKAnnotation>();

		public IMKAnnotation[] Annotations => annotations.ToArray();
		public bool ShowsUserLocation { get; set; }
		public CLLocationCoordinate2D CenterCoordinate { get; set; }
		public MKCoordinateRegion Region { get; set; }

		public void AddAnnotation(IMKAnnotation annotation) => annotations.Add(annotation);
		public void SetCenterCoordinate(CLLocationCoordinate2D coordinate, bool animated) => CenterCoordinate = coordinate;

		public void SetRegion(MKCoordinateRegion region, bool animated)
		{
			Region = region;
			CenterCoordinate = region.Center;
		}
	}
}
