// Stand-in for the Android head and the phone's platform (the Xamarin.Android toolchain is not
// served here): Xamarin.Forms platform services, the permission service, and what a renderer
// gives each page that comes to show. Alerts are printed and answered with accept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BLEExample.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BLEExample.Host
{
    public static class Platform
    {
        public static PermissionsService Permissions { get; } = new PermissionsService();
        public static List<string> Alerts { get; } = new List<string>();
        public static event Action PageShown;

        public static void Init()
        {
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IPermissionsService>(Permissions);
            MessagingCenter.Subscribe<Page, AlertArguments>(Permissions, Page.AlertSignalName, (page, alert) =>
            {
                var text = "[" + alert.Title + "] " + alert.Message;
                lock (Alerts)
                    Alerts.Add(text);
                Console.WriteLine(text);
                alert.SetResult(true);
            });
        }

        /// <summary>
        /// Shows the application's main page now and whenever it is replaced.
        /// </summary>
        public static void Run(Application app)
        {
            Show(app.MainPage);
            app.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    app.MainPage?.SendDisappearing();
            };
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show(app.MainPage);
            };
        }

        static void Show(Page page)
        {
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    Show(e.Page);
                };
                navigation.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    Show(navigation.CurrentPage);
                };
                navigation.IsPlatformEnabled = true;
                Show(navigation.CurrentPage);
            }
            page.IsPlatformEnabled = true;
            page.SendAppearing();
            if (!(page is NavigationPage))
                PageShown?.Invoke();
        }

        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            /// <summary>
            /// Runs the action at once on the calling thread, whereas Android posts it to the UI
            /// thread's queue. Code after the call therefore already sees its effects.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();

            /// <summary>
            /// The callback runs on thread-pool timer threads, not on the main thread as on
            /// Android, and calls can overlap when one outlasts the interval.
            /// </summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    if (!callback())
                        timer.Dispose();
                }, null, interval, interval);
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Large: return 22;
                    case NamedSize.Title: return 24;
                    default: return 16;
                }
            }

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// Creating a ticker throws here, whereas Android supplies one, so animations cannot
            /// run.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// Device.OpenUri and quitting do nothing here, instead of opening the link or closing
            /// the app as Android does.
            /// </summary>
            public void OpenUriAction(Uri uri) { }
            public void QuitApplication() { }
            /// <summary>
            /// Every view measures zero by zero, unlike Android, which measures the native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }
    }

    /// <summary>
    /// Stand-in for the phone's permission dialog: not granted until asked, then granted unless
    /// a test sets AnswerYes to false.
    /// </summary>
    public class PermissionsService : IPermissionsService
    {
        public bool Granted { get; set; }
        public bool AnswerYes { get; set; } = true;

        public bool CheckPermissions() => Granted;

        public void RequestPermissions(Action callback)
        {
            Granted = AnswerYes;
            callback();
        }
    }
}
