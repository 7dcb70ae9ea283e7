// Stand-in for Android's Android.OS, Android.Util, Android.Net and Android.Runtime (Xamarin.Android binding),
// for a plain process with no device. The stand-in device runs Android 8.0 (API 26) unless a test says
// otherwise; Log writes to standard error.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    /// <summary>A map from string keys to values, as intents and meta-data carry them.</summary>
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, Java.Lang.Object> _values = new Dictionary<string, Java.Lang.Object>();

        /// <summary>The value kept under the key, or null.</summary>
        public Java.Lang.Object Get(string key)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? value : null;
            }
        }

        public string GetString(string key)
        {
            return Get(key)?.ToString();
        }

        public void PutString(string key, string value)
        {
            lock (_values)
            {
                _values[key] = value == null ? null : new Java.Lang.String(value);
            }
        }

        public void PutParcelable(string key, IParcelable value)
        {
            lock (_values)
            {
                _values[key] = (Java.Lang.Object)value;
            }
        }
    }

    public enum BuildVersionCodes
    {
        N = 24,
        O = 26
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device's API level.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.O;
        }
    }

    public static class StrictMode
    {
        /// <summary>The stand-in device runs no StrictMode checks, so any policy is accepted and has no effect.</summary>
        public static void SetVmPolicy(VmPolicy policy)
        {
        }

        public sealed class VmPolicy : Java.Lang.Object
        {
            public sealed class Builder : Java.Lang.Object
            {
                public VmPolicy Build()
                {
                    return new VmPolicy();
                }
            }
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Debug(string tag, string message)
        {
            Console.Error.WriteLine($"D/{tag}: {message}");
        }

        public static void Error(string tag, string message)
        {
            Console.Error.WriteLine($"E/{tag}: {message}");
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>Pixels per dip; 2 on the stand-in device.</summary>
        public float Density { get; set; } = 2f;
    }

    public enum ComplexUnitType
    {
        Dip = 1
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            if (unit != ComplexUnitType.Dip)
            {
                throw new NotSupportedException(unit.ToString());
            }
            return value * metrics.Density;
        }
    }
}

namespace Android.Net
{
    /// <summary>A URI as Android keeps it: the text it was made from, with its host and decoded path.</summary>
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public string Path
        {
            get
            {
                return System.Uri.TryCreate(_text, UriKind.Absolute, out var uri)
                    ? System.Uri.UnescapeDataString(uri.AbsolutePath)
                    : null;
            }
        }

        public string Host
        {
            get
            {
                return System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? uri.Host : null;
            }
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(System.IO.Path.GetFullPath(file.Path)).AbsoluteUri);
        }

        public override string ToString()
        {
            return _text;
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>The app's resource ids are fixed in its Resource class; there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}
