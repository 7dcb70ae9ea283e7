// Stand-in for Xamarin.Essentials' device APIs (Xamarin.Essentials): a plain stand-in for the phone the
// app runs on. Secure storage is kept in memory, app data goes to a folder under the temp directory,
// opened URIs are recorded for a test or the example to read, and the device is an emulator unless a
// test or the example says otherwise.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        private static readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// The stored value, or null when the key has none.
        /// </summary>
        public static Task<string> GetAsync(string key)
        {
            lock (_values)
            {
                _values.TryGetValue(key, out var value);
                return Task.FromResult(value);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (_values)
            {
                _values[key] = value;
            }

            return Task.CompletedTask;
        }
    }

    public static class FileSystem
    {
        private static string _appDataDirectory;

        /// <summary>
        /// A folder of this process under the temp directory, created on first use. Tests may set
        /// another folder.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                if (_appDataDirectory == null)
                {
                    _appDataDirectory = Path.Combine(Path.GetTempPath(), $"app-data-{Process.GetCurrentProcess().Id}");
                }

                Directory.CreateDirectory(_appDataDirectory);
                return _appDataDirectory;
            }
            set => _appDataDirectory = value;
        }
    }

    public static class Launcher
    {
        private static readonly List<Uri> _openedUris = new List<Uri>();

        /// <summary>
        /// Whether the device has an app for a URI; true unless a test or the example clears it.
        /// </summary>
        public static bool CanOpen { get; set; } = true;

        /// <summary>
        /// The URIs opened so far, oldest first.
        /// </summary>
        public static IReadOnlyList<Uri> OpenedUris
        {
            get
            {
                lock (_openedUris)
                {
                    return _openedUris.ToArray();
                }
            }
        }

        public static Task<bool> CanOpenAsync(Uri uri)
        {
            return Task.FromResult(CanOpen);
        }

        /// <summary>
        /// Records the URI; throws when no app can open it.
        /// </summary>
        public static Task OpenAsync(Uri uri)
        {
            if (!CanOpen)
            {
                throw new InvalidOperationException($"No app can open {uri}.");
            }

            lock (_openedUris)
            {
                _openedUris.Add(uri);
            }

            return Task.CompletedTask;
        }
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _name;

        private DeviceIdiom(string name)
        {
            _name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => _name;
    }

    public readonly struct DevicePlatform
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => _name;
    }

    public static class DeviceInfo
    {
        public static string Model => "Stand-in Phone";

        public static string Manufacturer => "Stand-in";

        public static string VersionString => "10";

        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        /// <summary>
        /// An emulator unless a test or the example sets Physical.
        /// </summary>
        public static DeviceType DeviceType { get; set; } = DeviceType.Virtual;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public double Width { get; }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public double Height { get; }

        /// <summary>
        /// Pixels per device-independent unit.
        /// </summary>
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// A 1080 x 1920 phone at 420 dpi, i.e. about 411 x 731 device-independent units.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 2.625);
    }
}
