// Plain stand-in for Plugin.Geolocator: the phone's position comes from PHONE_LOCATION
// ("lat,lon", default Stockholm), and location is always on.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        bool IsGeolocationEnabled { get; }
        Task<Position> GetLastKnownLocationAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new PhoneGeolocator();

        private class PhoneGeolocator : IGeolocator
        {
            public double DesiredAccuracy { get; set; } = 100;

            /// <summary>
            /// Always true here; the library reports whether the device's location service is
            /// turned on.
            /// </summary>
            public bool IsGeolocationEnabled => true;

            public Task<Position> GetLastKnownLocationAsync()
            {
                return GetPositionAsync();
            }

            /// <summary>
            /// The timeout and DesiredAccuracy are ignored here, and PHONE_LOCATION is read again
            /// on every call.
            /// </summary>
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
            {
                var parts = (Environment.GetEnvironmentVariable("PHONE_LOCATION") ?? "59.3293,18.0686").Split(',');
                var latitude = double.Parse(parts[0], CultureInfo.InvariantCulture);
                var longitude = double.Parse(parts[1], CultureInfo.InvariantCulture);
                return Task.FromResult(new Position(latitude, longitude));
            }
        }
    }
}
