// Stand-in for the Xamarin.Essentials package (the phone's own services), written for this app. The phone
// stand-in sets the position and the network; secure storage is a file under the local application data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        /// <summary>
        /// Entries are written to this file as unencrypted JSON, unlike Xamarin.Essentials, which
        /// keeps them in the platform's Keychain or KeyStore.
        /// </summary>
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "securestorage.json");

        static Dictionary<string, string> Read() =>
            File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        static void Write(Dictionary<string, string> entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(entries));
        }

        public static Task<string> GetAsync(string key) => Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            var entries = Read();
            entries[key] = value ?? throw new ArgumentNullException(nameof(value));
            Write(entries);
            return Task.CompletedTask;
        }

        public static void Remove(string key)
        {
            var entries = Read();
            entries.Remove(key);
            Write(entries);
        }
    }

    public enum NetworkAccess { None, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess _networkAccess = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public static NetworkAccess NetworkAccess
        {
            get => _networkAccess;
            set
            {
                if (value == _networkAccess)
                    return;
                _networkAccess = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value));
            }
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

        // Great circle distance in kilometres (haversine), on a sphere of the Earth's mean radius.
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            // The units argument is ignored, so the result is always in kilometres, unlike
            // Xamarin.Essentials, which also converts to miles.
            double Radians(double degrees) => degrees * Math.PI / 180;
            var dLat = Radians(locationEnd.Latitude - locationStart.Latitude);
            var dLon = Radians(locationEnd.Longitude - locationStart.Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Radians(locationStart.Latitude)) * Math.Cos(Radians(locationEnd.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Sqrt(a));
        }
    }

    public enum DistanceUnits { Kilometers }

    public static class Geolocation
    {
        // The phone's position, set by the phone stand-in.
        public static Location Position { get; set; }

        /// <summary>
        /// Hands back whatever Position holds, possibly null, and never asks for permission, unlike
        /// Xamarin.Essentials, which queries the device.
        /// </summary>
        public static Task<Location> GetLocationAsync() => Task.FromResult(Position);
    }

    public enum NavigationMode { None, Driving }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        /// <summary>
        /// Only writes a line to the console, where Xamarin.Essentials opens the device's map app.
        /// </summary>
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine(FormattableString.Invariant($"[map] directions ({options.NavigationMode}) to {location.Latitude},{location.Longitude}"));
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Console.WriteLine("[dialer] " + (string.IsNullOrWhiteSpace(number) ? throw new ArgumentNullException(nameof(number)) : number));
    }

    public class FeatureNotSupportedException : NotSupportedException { }

    public class PermissionException : UnauthorizedAccessException { }
}
