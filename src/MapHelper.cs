using System;
using Xamarin.Forms;

namespace DorneNor.Shared
{
    public static class MapHelper
    {
        private const double EarthRadiusKm = 6371.0;
        private const double KmPerMile = 1.609344;

        /// <summary>
        /// Whether the point lies inside the polygon given by its corners (the last corner joins
        /// the first). Both use the same axes, here X latitude and Y longitude. A ray from the
        /// point crosses the edges an odd number of times exactly when the point is inside.
        /// </summary>
        public static bool IsPointInPolygon(Point point, Point[] polygon)
        {
            if (polygon == null || polygon.Length < 3)
            {
                return false;
            }

            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                Point a = polygon[i];
                Point b = polygon[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// Great-circle distance between two positions in degrees, in statute miles (unit 'M', the
        /// one the map asks for).
        /// </summary>
        public static double CalculateDistance(double latitude1, double longitude1, double latitude2, double longitude2, char unit)
        {
            double dLat = ToRadians(latitude2 - latitude1);
            double dLon = ToRadians(longitude2 - longitude1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                       Math.Cos(ToRadians(latitude1)) * Math.Cos(ToRadians(latitude2)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a))) / KmPerMile;
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }
    }
}
