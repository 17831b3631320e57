// Stands for Xamarin.Essentials: the phone's storage, device information and the apps the phone opens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    // What the phone would open (dialer, browser, maps, mail, settings, store): printed and kept for reading.
    public static class DeviceActions
    {
        public static readonly List<string> Log = new List<string>();

        public static void Record(string what)
        {
            lock (Log)
            {
                Log.Add(what);
            }
            Console.Out.WriteLine("[device] " + what);
        }
    }

    // A small key/value file in the app's data folder (CYVIDOR_DATA, default $HOME/.cyvidor).
    internal class KeyValueFile
    {
        private readonly string name;

        public KeyValueFile(string name)
        {
            this.name = name;
        }

        // The data folder is read at each use: a new phone (a new CYVIDOR_DATA) has its own storage.
        private string path
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("CYVIDOR_DATA");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cyvidor");
                }
                return Path.Combine(folder, name);
            }
        }

        public string Get(string key)
        {
            lock (this)
            {
                Dictionary<string, string> values = Read();
                return values.TryGetValue(key, out string value) ? value : null;
            }
        }

        public void Set(string key, string value)
        {
            lock (this)
            {
                Dictionary<string, string> values = Read();
                values[key] = value;
                Write(values);
            }
        }

        public bool Remove(string key)
        {
            lock (this)
            {
                Dictionary<string, string> values = Read();
                bool removed = values.Remove(key);
                if (removed)
                {
                    Write(values);
                }
                return removed;
            }
        }

        private Dictionary<string, string> Read()
        {
            if (!File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>();
        }

        private void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    public static class Preferences
    {
        private static readonly KeyValueFile store = new KeyValueFile("preferences.json");

        public static string Get(string key, string defaultValue)
        {
            return store.Get(key) ?? defaultValue;
        }

        public static void Set(string key, string value)
        {
            if (value == null)
            {
                store.Remove(key);
            }
            else
            {
                store.Set(key, value);
            }
        }

        public static void Set(string key, bool value)
        {
            // The boolean is kept as the text True or False among the strings; the library stores
            // it as a typed boolean in Android's shared preferences.
            store.Set(key, value.ToString());
        }
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are written as plain JSON in the data folder; on Android the library encrypts
        /// them with a key from the Android KeyStore before storing them.
        /// </summary>
        private static readonly KeyValueFile store = new KeyValueFile("securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            return Task.FromResult(store.Get(key));
        }

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            store.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            return store.Remove(key);
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();

        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    // The phone this program stands for: an Android 11 device.
    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static string VersionString => "11";
    }

    public static class AppInfo
    {
        // The app's version as the package manager reports it (the start program's assembly version).
        public static string VersionString
        {
            get
            {
                Version version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
                return version == null ? "1.0" : version.ToString();
            }
        }

        public static void ShowSettingsUI()
        {
            DeviceActions.Record("settings of the app");
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            DeviceActions.Record("open " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            DeviceActions.Record("dial " + number);
        }
    }

    public enum NavigationMode
    {
        None,
        Default,
        Bicycling,
        Driving,
        Transit,
        Walking
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }

        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            string place = latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + ","
                + longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
            string name = string.IsNullOrEmpty(options?.Name) ? "" : " (" + options.Name + ")";
            string navigation = options == null || options.NavigationMode == NavigationMode.None ? "" : " navigate " + options.NavigationMode;
            DeviceActions.Record("map " + place + name + navigation);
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
            string to = message?.To == null ? "" : string.Join(", ", message.To);
            DeviceActions.Record("e-mail to " + to + " subject \"" + message?.Subject + "\"");
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        /// <summary>
        /// The text lives only in this process; the library reads and writes the phone's system
        /// clipboard, which other apps share.
        /// </summary>
        private static string text;

        public static Task SetTextAsync(string value)
        {
            text = value;
            DeviceActions.Record("clipboard " + value);
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync()
        {
            return Task.FromResult(text);
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message)
        {
        }
    }
}
