// Stand-in for the platform services that the Xamarin.Forms Android platform gives Forms: main thread,
// timers, animation ticker, device info, named sizes, system styles, and the Application.Properties store
// (a file in the device's data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !Host.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here. The Xamarin.Forms Android platform reads the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Host.Post(action);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            await (await http.GetAsync(uri, cancellationToken)).Content.ReadAsStreamAsync();

        public IIsolatedStorageFile GetUserStoreForApplication() => new DataFolderStorage();

        public void OpenUriAction(Uri uri) =>
            Host.StartActivity(null, new global::Android.Content.Intent(global::Android.Content.Intent.ActionView,
                global::Android.Net.Uri.Parse(uri.ToString())));

        /// <summary>Timers run on the main thread; the callback returning true runs it again after the interval.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            long ms = (long)interval.TotalMilliseconds;
            void Tick()
            {
                if (callback()) Host.Post(Tick, ms);
            }
            Host.Post(Tick, ms);
        }

        public void QuitApplication() => Host.FinishAll();

        /// <summary>
        /// Every view measures 40 x 20 here, whatever the view and constraints. Xamarin.Forms
        /// measures the view of the element's renderer.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(40, 20));
    }

    /// <summary>Drives Forms animations from the main thread, about 60 frames a second while any runs.</summary>
    public sealed class LooperTicker : Ticker
    {
        static int running;

        /// <summary>True while an animation is running.</summary>
        public static bool Running => Volatile.Read(ref running) > 0;

        bool enabled;

        protected override void EnableTimer()
        {
            if (enabled) return;
            enabled = true;
            Interlocked.Increment(ref running);
            Host.Post(Frame, 16);
        }

        protected override void DisableTimer()
        {
            if (!enabled) return;
            enabled = false;
            Interlocked.Decrement(ref running);
        }

        void Frame()
        {
            if (!enabled) return;
            SendSignals();
            if (enabled) Host.Post(Frame, 16);
        }
    }

    /// <summary>A phone of 1080 x 1920 pixels at 3 pixels a unit: 360 x 640 units.</summary>
    public sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        /// <summary>
        /// These sizes are fixed here. Xamarin.Forms Android reads them from the device's display
        /// metrics.
        /// </summary>
        public override double ScalingFactor => 3;
    }

    public sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, double size) =>
                resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            // Each style sets only a fixed font size here. Xamarin.Forms Android builds these
            // styles from the Android theme's text appearances.
            Add(Device.Styles.TitleStyleKey, 24);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 14);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return resources;
        }
    }

    /// <summary>Keeps Application.Properties in a file of the device's data folder.</summary>
    public sealed class PropertiesDeserializer : IDeserializer
    {
        static string PathName => Path.Combine(Host.DataDir, "PropertyStore.forms");

        static DataContractSerializer Serializer() => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            if (File.Exists(PathName))
            {
                try
                {
                    using var stream = File.OpenRead(PathName);
                    result = (Dictionary<string, object>)Serializer().ReadObject(stream);
                }
                catch (SerializationException) { }
            }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            string temp = PathName + ".tmp";
            using (var stream = File.Create(temp))
                Serializer().WriteObject(stream, new Dictionary<string, object>(properties));
            File.Move(temp, PathName, true);
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's private storage: files under the device's data folder.</summary>
    sealed class DataFolderStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Host.DataDir, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
