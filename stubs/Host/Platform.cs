// Stand-in for a device's Xamarin.Forms platform: the main-thread loop, timers, ticker, device info,
// system resources and the file that keeps Application.Properties.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace mPass.Host
{
    // The main thread: runs posted work in order; async continuations of UI code come back to it.
    class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        internal readonly Thread Thread;

        internal MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                try
                {
                    if (queue.TryTake(out var work, 50))
                        work();
                    HostApp.Refresh();
                }
                catch (Exception e)
                {
                    HostApp.Errors.Add(e);
                    Console.Error.WriteLine(e);
                }
            }
        }
    }

    class Platform : IPlatformServices
    {
        readonly MainLoop loop = new MainLoop();

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
        /// <summary>
        /// Always Android here, whatever system runs the host.
        /// </summary>
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here, where a device reports its system theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(_ => action(), null);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public Ticker CreateTicker() => new FrameTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => GetHash(input);
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// Every view measures as an empty size here, where a device's renderer measures the native
        /// control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small or NamedSize.Caption => 12, NamedSize.Medium or NamedSize.Subtitle => 16,
            NamedSize.Large => 20, NamedSize.Header => 18, NamedSize.Title => 22, _ => 14
        };

        /// <summary>
        /// Throws for every URI here, where the platform downloads the stream.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => new ImageCache();
        /// <summary>
        /// Only prints the link here, where a device hands it to the system to open.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"open: {uri}");
        public void QuitApplication() => Environment.Exit(0);

        // About 60 frames a second for animations, run on the main loop.
        class FrameTicker : Ticker
        {
            Timer timer;
            protected override void EnableTimer() =>
                timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals(-1)), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }
    }

    class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    // The store UriImageSource keeps its image cache in: it only has to exist, as no renderer fetches images.
    class ImageCache : IIsolatedStorageFile
    {
        public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);
        /// <summary>
        /// No cached file ever exists here, so every cache lookup misses.
        /// </summary>
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => throw new NotSupportedException();
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => throw new NotSupportedException();
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => throw new NotSupportedException();
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// An empty dictionary here, so the platform's built-in Device.Styles entries are absent.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // Application.Properties in properties.json of the data folder.
    class PropertiesFile : IDeserializer
    {
        static string Path => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mPass", "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(
            File.Exists(Path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path)) : null);

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.WriteAllText(Path, JsonConvert.SerializeObject(properties));
            return Task.CompletedTask;
        }
    }
}
