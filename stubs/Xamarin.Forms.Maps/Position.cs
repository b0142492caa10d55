// Working replacement for Xamarin.Forms.Maps' geography types: a point (Position), a length
// (Distance) and a region (MapSpan) around a centre.
using System;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        /// <summary>
        /// Stores both values as given, while Xamarin.Forms.Maps clamps latitude to -90..90 and
        /// longitude to -180..180.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public static bool operator ==(Position left, Position right)
        {
            return left.Latitude == right.Latitude && left.Longitude == right.Longitude;
        }

        public static bool operator !=(Position left, Position right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Position other && this == other;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Latitude, Longitude);
        }
    }

    public struct Distance
    {
        private const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers
        {
            get { return Meters / 1000; }
        }

        public static Distance FromKilometers(double kilometers)
        {
            return new Distance(kilometers * 1000);
        }

        public static Distance FromMiles(double miles)
        {
            return new Distance(miles * MetersPerMile);
        }
    }

    public class MapSpan
    {
        // Length of one degree of latitude, near enough everywhere.
        private const double KilometersPerDegree = 111.32;

        /// <summary>
        /// Keeps the spans as given, while Xamarin.Forms.Maps clamps them to at most 90 and 180
        /// degrees, with a small positive minimum.
        /// </summary>
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latitudeDegrees = 2 * radius.Kilometers / KilometersPerDegree;
            double longitudeDegrees = latitudeDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 0.01);
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }
}
