// Stand-in for the Java runtime classes that Xamarin.Android binds (Java.Lang, Java.IO, Java.Util, Java.Text),
// for a plain process with no Android device. Only what the app's Android head calls is here.
// Runtime.Exec runs the program on this machine and, as Android does, throws Java.IO.IOException when the
// program cannot be found.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Java.Lang
{
    /// <summary>Base of every bound Java object.</summary>
    public class Object
    {
    }

    public interface ICharSequence
    {
        int Length();
    }

    public interface IComparable
    {
        int CompareTo(Object other);
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? "";
        }

        public int Length()
        {
            return _value.Length;
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public sealed class Double : Object, IComparable
    {
        private readonly double _value;

        public Double(double value)
        {
            _value = value;
        }

        public double DoubleValue()
        {
            return _value;
        }

        public int CompareTo(Object other)
        {
            return _value.CompareTo(((Double)other)._value);
        }

        public override string ToString()
        {
            return _value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Runs programs on this machine. The program gets no input (its standard input is closed at once) and its
    /// output is read and dropped, so it ends by itself.
    /// </summary>
    public sealed class Runtime
    {
        private static readonly Runtime _runtime = new Runtime();

        private Runtime()
        {
        }

        public static Runtime GetRuntime()
        {
            return _runtime;
        }

        public Process Exec(string command)
        {
            var parts = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            var startInfo = new System.Diagnostics.ProcessStartInfo(parts[0])
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            for (var i = 1; i < parts.Length; i++)
            {
                startInfo.ArgumentList.Add(parts[i]);
            }

            System.Diagnostics.Process process;
            try
            {
                process = System.Diagnostics.Process.Start(startInfo);
            }
            catch (Win32Exception e)
            {
                // Android's words: the system's text for the error number, e.g. "error=2, No such file or directory".
                var reason = new Win32Exception(e.NativeErrorCode).Message;
                throw new Java.IO.IOException($"Cannot run program \"{parts[0]}\": error={e.NativeErrorCode}, {reason}", e);
            }

            process.StandardInput.Close();
            process.OutputDataReceived += (s, e) => { };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return new Process(process);
        }
    }

    public sealed class Process : Object
    {
        private readonly System.Diagnostics.Process _process;

        internal Process(System.Diagnostics.Process process)
        {
            _process = process;
        }
    }
}

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

namespace Java.Util
{
    /// <summary>A point in time, as milliseconds since 1970-01-01 UTC.</summary>
    public class Date : Java.Lang.Object, Java.Lang.IComparable
    {
        public Date(long time)
        {
            Time = time;
        }

        public long Time { get; set; }

        public int CompareTo(Java.Lang.Object other)
        {
            return Time.CompareTo(((Date)other).Time);
        }

        internal DateTime ToUtcDateTime()
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(Time).UtcDateTime;
        }
    }

    public interface IList
    {
        Java.Lang.Object[] ToArray();
    }
}

namespace Java.Text
{
    /// <summary>
    /// Formats dates in this machine's time zone. The pattern is used as a .NET date format; the letters the
    /// app uses (yyyy MM dd HH mm ss) mean the same in both.
    /// </summary>
    public class SimpleDateFormat : Java.Lang.Object
    {
        private readonly string _pattern;

        public SimpleDateFormat(string pattern)
        {
            _pattern = pattern;
        }

        public string Format(Java.Lang.Object value)
        {
            if (!(value is Java.Util.Date date))
            {
                throw new ArgumentException("Cannot format given Object as a Date");
            }

            return date.ToUtcDateTime().ToLocalTime().ToString(_pattern, CultureInfo.InvariantCulture);
        }
    }
}

// The app's Android head imports these namespaces without using anything from them; the holders only make the
// namespaces exist.
namespace Java.Nio
{
    internal static class NamespaceHolder
    {
    }
}

namespace Java.Security.Cert
{
    internal static class NamespaceHolder
    {
    }
}

namespace Java.Interop
{
    internal static class NamespaceHolder
    {
    }
}
