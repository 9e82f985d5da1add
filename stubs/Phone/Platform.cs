// Stand-in for the Forms platform back-end and the Android head's services: what Forms.Init and
// the Android project handed to the app, as plain parts that run on the phone stand-in's main loop
// and report what the app asked of them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace LorviDor.Phone
{
    sealed class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;
        readonly HashSet<Timer> timers = new HashSet<Timer>();

        public PlatformServices(MainLoop loop) => this.loop = loop;

        public bool IsInvokeRequired => !loop.IsMainThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        /// <summary>
        /// Every name but Micro, Medium and Large gives 14, and the other two arguments are
        /// ignored, while Android gives Title, Body and the like sizes of their own.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new NoStorage();

        /// <summary>
        /// This is only reported; Android opens the URI in another activity.
        /// </summary>
        public void OpenUriAction(Uri uri) => Phone.Report("opened " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Enqueue(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    lock (timers) { timers.Remove(timer); timer.Dispose(); }
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Phone.Report("the app asked to quit");

        /// <summary>
        /// This throws, as does GetMD5Hash, whereas Android returns a hash of the input.
        /// </summary>
        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        /// <summary>
        /// This returns an empty request, where Android measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    sealed class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public LoopTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer() => timer = new Timer(_ => loop.Enqueue(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    // Nothing is ever loaded into the image cache without a renderer; UriImageSource only needs a store to exist.
    sealed class NoStorage : IIsolatedStorageFile
    {
        public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(false);
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => throw new NotSupportedException();
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => throw new NotSupportedException();
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => throw new NotSupportedException();
    }

    public sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// This returns an empty dictionary, unlike the Android provider, which fills it with the
        /// system text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public sealed class AdInterstitialService : TV.IAdInterstitialService
    {
        public void SetTimer(int timer) => Phone.Report("interstitial service: timer " + timer);
        public void StartService() => Phone.Report("interstitial service: started");
        public void StopService() => Phone.Report("interstitial service: stopped");
        public void StartBroadcastReceiverService() => Phone.Report("interstitial service: broadcast receiver started");
        public void StopBroadcastReceiverService() => Phone.Report("interstitial service: broadcast receiver stopped");
    }

    public sealed class FacebookAdInterstitial : TV.IFacebookAdInterstitial
    {
        public Action AdLoaded { get; set; }
        public Action AdOpened { get; set; }
        public Action AdDismissed { get; set; }
        public Action<int> AdFailedToLoad { get; set; }
        public void ShowAd() => Phone.Report("interstitial ad: shown");
    }

    public sealed class BaseUrl : TV.IBaseUrl
    {
        public string Get() => "file:///android_asset/";
    }
}
