// Stand-in for Xamarin.Essentials (its served netstandard build only throws): Preferences and
// SecureStorage kept in JSON files in the device data folder, an in-memory Clipboard, and
// Launcher, Share and TextToSpeech writing one line each to standard output.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    static class Store
    {
        static readonly object gate = new object();

        // Reads the file on each call and writes it back when asked, so values survive a restart.
        internal static T Use<T>(string name, Func<JObject, T> use, bool write)
        {
            lock (gate)
            {
                var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mPass");
                var file = Path.Combine(dir, name);
                var values = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
                var result = use(values);
                if (write)
                {
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(file, values.ToString());
                }
                return result;
            }
        }

        internal static T Get<T>(string name, string key, T defaultValue) =>
            Use(name, v => v.TryGetValue(key, out var value) ? value.ToObject<T>() : defaultValue, false);

        internal static void Set(string name, string key, object value) =>
            Use(name, v => v[key] = value == null ? null : JToken.FromObject(value), true);

        internal static bool Remove(string name, string key) => Use(name, v => v.Remove(key), true);
    }

    public static class Preferences
    {
        const string File = "preferences.json";

        public static string Get(string key, string defaultValue) => Store.Get(File, key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Store.Get(File, key, defaultValue);
        public static int Get(string key, int defaultValue) => Store.Get(File, key, defaultValue);
        public static DateTime Get(string key, DateTime defaultValue) => Store.Get(File, key, defaultValue);
        public static void Set(string key, string value) => Store.Set(File, key, value);
        public static void Set(string key, bool value) => Store.Set(File, key, value);
        public static void Set(string key, int value) => Store.Set(File, key, value);
        public static void Set(string key, DateTime value) => Store.Set(File, key, value);
        public static bool ContainsKey(string key) => Store.Use(File, v => v.ContainsKey(key), false);
        public static void Remove(string key) => Store.Remove(File, key);
    }

    public static class SecureStorage
    {
        const string File = "securestorage.json";

        /// <summary>
        /// Values sit in this file as plain JSON text. Xamarin.Essentials instead keeps them
        /// protected by the platform's keychain or keystore.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get<string>(File, key, null));

        public static Task SetAsync(string key, string value)
        {
            Store.Set(File, key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => Store.Remove(File, key);
    }

    public static class Clipboard
    {
        static string text;

        public static Task SetTextAsync(string text)
        {
            Clipboard.text = text;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(text);
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("open: " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"share: {request.Title}: {request.Text}");
            return Task.CompletedTask;
        }
    }

    public class SpeechOptions
    {
        public float? Volume { get; set; }
        public float? Pitch { get; set; }
    }

    public static class TextToSpeech
    {
        /// <summary>
        /// settings is ignored here, so Volume and Pitch have no effect; Xamarin.Essentials applies
        /// them to the speech.
        /// </summary>
        public static Task SpeakAsync(string text, SpeechOptions settings = null)
        {
            Console.WriteLine("speak: " + text);
            return Task.CompletedTask;
        }
    }

    public static class DeviceInfo
    {
        public static string Name => Environment.MachineName;
    }

    public static class AppInfo
    {
        // The version of the app's assembly (the one holding the running Application).
        public static string VersionString => Forms.Application.Current.GetType().Assembly.GetName().Version.ToString(3);
    }
}
