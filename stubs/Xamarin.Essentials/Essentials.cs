// Plain stand-in for Xamarin.Essentials (the served package throws for every call this app makes):
// links, e-mail and shares go to the phone's log; the position comes from PHONE_LOCATION
// ("lat,lon", default Stockholm), permissions are granted, the display is 1080x1920.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Android.Util;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Log.Info("Launcher", "open " + uri);
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var to = message.To == null ? "" : string.Join(", ", message.To);
            Log.Info("Email", "e-mail to " + to + ": " + message.Subject + " | " + message.Body);
            return Task.CompletedTask;
        }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Log.Info("Share", "share " + request.Title + ": " + request.File?.FullPath);
            return Task.CompletedTask;
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// Never returns null here, whereas Xamarin.Essentials can return null when the device has
        /// no known location.
        /// </summary>
        public static Task<Location> GetLocationAsync()
        {
            var parts = (Environment.GetEnvironmentVariable("PHONE_LOCATION") ?? "59.3293,18.0686").Split(',');
            var latitude = double.Parse(parts[0], CultureInfo.InvariantCulture);
            var longitude = double.Parse(parts[1], CultureInfo.InvariantCulture);
            return Task.FromResult(new Location(latitude, longitude));
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    public static class Permissions
    {
        public class LocationWhenInUse
        {
        }

        /// <summary>
        /// Accepts and ignores any type argument here, while Xamarin.Essentials restricts it to its
        /// permission classes and checks that permission on the device.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<T>()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public static Task<PermissionStatus> RequestAsync<T>()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920);
    }

    public class FeatureNotSupportedException : Exception
    {
    }
}
