// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android), which needs the
// Android SDK: Forms.Init and FormsAppCompatActivity as MainActivity calls them. Xamarin.Forms runs
// headless on a Device.PlatformServices of the host's main thread; nothing is drawn, the device
// stand-in reads the pages instead.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidHost;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// This stub sets up no renderers, so no page is drawn; Xamarin.Forms on Android creates
        /// its native views at this point.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }

    class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient Client = new HttpClient();

        public bool IsInvokeRequired => !MainThread.IsCurrent;

        /// <summary>
        /// Always light here, while Android follows the system's dark mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new HeadlessTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return Client.GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new FolderStorage(Path.Combine(Path.GetTempPath(), "xamarin-forms-store"));
        }

        public void OpenUriAction(Uri uri)
        {
            // This stub only prints the address, while Xamarin.Forms on Android opens it with an
            // activity that can view it.
            Console.WriteLine($"Browser: opened {uri}");
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            MainThread.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            Launcher.Close();
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every native size is zero here, while Android measures the view's renderer.
            return new SizeRequest(Size.Zero);
        }
    }

    /// <summary>
    /// The app's own storage (Xamarin.Forms keeps its image cache there), in a folder.
    /// </summary>
    class FolderStorage : IIsolatedStorageFile
    {
        readonly string _root;

        public FolderStorage(string root)
        {
            _root = root;
        }

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Path.Combine(_root, path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Path.Combine(_root, path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Path.Combine(_root, path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(_root, path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Path.Combine(_root, path), mode, access, share));
    }

    /// <summary>
    /// Animation frames every 16 ms on the main thread while animations run.
    /// </summary>
    class HeadlessTicker : Ticker
    {
        bool _enabled;

        protected override void EnableTimer()
        {
            _enabled = true;
            MainThread.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (_enabled)
                    SendSignals();
                return _enabled;
            });
        }

        protected override void DisableTimer()
        {
            _enabled = false;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Shows the app's main page and sends it to sleep and back with the activity, as Xamarin.Forms
    /// does on Android.
    /// </summary>
    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _restarted;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            _application = application;
            var page = (IPageController)application.MainPage;
            page.SendAppearing();
            // The side menu's page is laid out in the window with the detail page.
            if (application.MainPage is FlyoutPage flyoutPage)
            {
                ((IPageController)flyoutPage.Flyout).SendAppearing();
                ((IPageController)flyoutPage.Detail).SendAppearing();
            }
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (_restarted)
                _application?.SendResume();
            else
                _application?.SendStart();
        }

        protected internal override void OnRestart()
        {
            base.OnRestart();
            _restarted = true;
        }

        protected internal override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }
    }
}
