// Stand-in for the Xamarin.Essentials package: what would leave the app (links, browser,
// share sheet, e-mail, dialer) is written to standard output; the device's position comes from a setting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task<bool> TryOpenAsync(string uri) => TryOpenAsync(new Uri(uri));

        /// <summary>
        /// Gives true for any URI, whereas the library gives false when no app can handle it.
        /// </summary>
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            Console.WriteLine($"Launcher: open {uri}");
            return Task.FromResult(true);
        }

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"Launcher: open {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"Browser: open {uri}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));
    }

    public class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"Share: {request.Title}: {request.Text}");
            return Task.CompletedTask;
        }
    }

    public enum EmailBodyFormat
    {
        PlainText = 0,
        Html = 1
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public EmailBodyFormat BodyFormat { get; set; }

        public List<string> To { get; set; } = new();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"Email: to {string.Join(", ", message.To)}: {message.Subject}: {message.Body}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Console.WriteLine($"PhoneDialer: call {number}");
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Default = 0,
        Lowest = 1,
        Low = 2,
        Medium = 3,
        High = 4,
        Best = 5
    }

    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
        }

        public GeolocationRequest(GeolocationAccuracy accuracy) => DesiredAccuracy = accuracy;

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>
        /// The device's position from the setting STOREAPP_DEVICE_LOCATION, "latitude,longitude" (e.g. 30.0444,31.2357);
        /// unset, the device is at 30.0444,31.2357 (Cairo, Tahrir Square).
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken = default)
        {
            // The request's accuracy and the token are ignored, and the position comes back at
            // once; a setting with no comma throws IndexOutOfRangeException, and a part that is
            // not a number throws FormatException.
            var position = Environment.GetEnvironmentVariable("STOREAPP_DEVICE_LOCATION") is { Length: > 0 } setting ? setting : "30.0444,31.2357";
            var parts = position.Split(',');
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }
}
