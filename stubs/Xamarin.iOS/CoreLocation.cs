// Stand-in for Xamarin.iOS CoreLocation: no position arrives by itself; a test or run delivers one with CLLocationManager.DeliverLocation,
// and the geocoder finds no place (Apple's geocoding service is not at hand).
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace CoreLocation
{
	public struct CLLocationCoordinate2D
	{
		public double Latitude;
		public double Longitude;
		public CLLocationCoordinate2D(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
	}

	public class CLLocation : NSObject
	{
		public const double AccuracyBest = -1;
		public const double AccuracyNearestTenMeters = 10;

		public CLLocation(double latitude, double longitude)
			: this(new CLLocationCoordinate2D(latitude, longitude), 0, 0, -1, -1, -1, NSDate.Now) { }

		/// <summary>
		/// altitude and vAccuracy are dropped, unlike iOS, which keeps them as Altitude and
		/// VerticalAccuracy.
		/// </summary>
		public CLLocation(CLLocationCoordinate2D coordinate, double altitude, double hAccuracy, double vAccuracy, double course, double speed, NSDate timestamp)
		{
			Coordinate = coordinate;
			HorizontalAccuracy = hAccuracy;
			Course = course;
			Speed = speed;
			Timestamp = timestamp;
		}

		public CLLocationCoordinate2D Coordinate { get; }
		public double HorizontalAccuracy { get; }
		public double Course { get; }
		public double Speed { get; }
		public NSDate Timestamp { get; }
	}

	public class CLLocationsUpdatedEventArgs : EventArgs
	{
		public CLLocationsUpdatedEventArgs(CLLocation[] locations) { Locations = locations; }
		public CLLocation[] Locations { get; }
	}

	public class CLLocationManager : NSObject
	{
		static readonly List<CLLocationManager> started = new List<CLLocationManager>();

		public double DesiredAccuracy { get; set; } = CLLocation.AccuracyBest;
		public double DistanceFilter { get; set; } = -1;

		public event EventHandler<CLLocationsUpdatedEventArgs> LocationsUpdated;

		/// <summary>
		/// No location permission is asked or checked here, while iOS sends no updates without it.
		/// </summary>
		public void StartUpdatingLocation()
		{
			lock (started) if (!started.Contains(this)) started.Add(this);
		}

		public void StopUpdatingLocation()
		{
			lock (started) started.Remove(this);
		}

		// Stand-in only: a position as the device would report it, raised on every started manager, on the main loop.
		public static void DeliverLocation(CLLocation location)
		{
			CLLocationManager[] managers;
			lock (started) managers = started.ToArray();
			foreach (var m in managers)
				MainLoop.Send(() => m.LocationsUpdated?.Invoke(m, new CLLocationsUpdatedEventArgs(new[] { location })));
		}
	}

	public class CLPlacemark : NSObject
	{
		public CLLocation Location { get; }
	}

	public delegate void CLGeocodeCompletionHandler(CLPlacemark[] placemarks, NSError error);

	public class CLGeocoder : NSObject
	{
		// Apple's geocoding service is not at hand: it answers on the main loop that it found nothing (kCLErrorGeocodeFoundNoResult).
		public void GeocodeAddress(string addressString, CLGeocodeCompletionHandler completionHandler)
		{
			MainLoop.Post(() => completionHandler(null, new NSError(new NSString("kCLErrorDomain"), 8)));
		}
	}
}
