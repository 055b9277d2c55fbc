/*
 * Each test's constructor resets the app on the Phone. Helpers then seed profiles, launch the app,
 * find controls in the logical page tree, drive them and poll for results. Service starts the
 * service replacement as a separate dotnet process once per run, and can start single-answer
 * fixture listeners. Parallel runs are switched off because all tests share the static Phone, the
 * process environment and Application.Current.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Android;
using Valrabex.Mobil.Helpers;
using Valrabex.Mobil.ViewModels;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valrabex.Mobil.Tests
{
    // Each test gets a phone with an empty app folder and the app installed, not running.
    public abstract class DeviceTest
    {
        protected DeviceTest()
        {
            // A fresh temporary folder per test gives the app empty storage, so profiles stored by
            // an earlier test never show up.
            Environment.SetEnvironmentVariable("ANDROID_APP_DIR", Directory.CreateTempSubdirectory("phone").FullName);
            Android.App.NotificationManager.FromContext(Android.App.Application.Context).CancelAll();
            Phone.Kill();
            Phone.Install(typeof(App).Assembly);
        }

        // Nothing listens on port 9 of this machine.
        protected const string Unreachable = "http://127.0.0.1:9";

        protected static Page Top => ((NavigationPage)Application.Current.MainPage).CurrentPage;

        protected static T Launch<T>() where T : Page
        {
            Phone.Launch();
            return Until(() => Top as T);
        }

        /// <summary>
        /// Polls every 20 ms for up to 15 seconds, treating null and false as "not yet" and
        /// returning the first other value. A bool? such as Html?.Contains keeps waiting while it
        /// is null. On timeout the assertion fails, listing every line the device logged.
        /// </summary>
        protected static T Until<T>(Func<T> value)
        {
            var watch = Stopwatch.StartNew();
            T result;
            while ((result = value()) == null || result.Equals(false))
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15), "waited in vain; the device showed:\n" + string.Join("\n", Phone.Lines));
                Thread.Sleep(20);
            }
            return result;
        }

        /// <summary>
        /// Matches a whole logged line exactly, not part of one.
        /// </summary>
        protected static void UntilSaw(string line) => Until(() => Phone.Lines.Contains(line));

        // MainPage on top, with the start page that the service replacement gave it loaded.
        protected static Views.MainPage UntilStartPageLoaded()
        {
            var page = Until(() => Top as Views.MainPage);
            Until(() => Phone.WebView?.Url == Service.Url + "/Home/Index" && !page.IsLoading);
            return page;
        }

        protected static UserModel Store(string name, string userName = "ayse", string password = "1234", string serviceUrl = Unreachable, bool notifications = true, int badge = 0)
        {
            var user = new UserModel { ProfileId = Guid.NewGuid().ToString(), ProfileName = name, UserName = userName, Password = password, ServiceUrl = serviceUrl, ReceiveNotification = notifications, Badge = badge };
            SettingHelper.SaveUserSettings(user).Wait();
            Until(() => SettingHelper.GetUserProfiles().Any(p => p.ProfileId == user.ProfileId));
            return user;
        }

        /// <summary>
        /// Depth-first, each child before its own children, over logical children only.
        /// </summary>
        protected static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        /// <summary>
        /// Single throws unless exactly one toolbar item has the text.
        /// </summary>
        protected static void TapToolbar(Page page, string text) => ((IMenuItemController)page.ToolbarItems.Single(t => t.Text == text)).Activate();

        // Types the texts into the page's entries, in order.
        protected static void Fill(Page page, params string[] texts)
        {
            // Zip stops at the shorter sequence, so Fill(page, "Ev") changes only the first entry
            // and leaves the others as they were.
            foreach (var (entry, text) in Descendants(page).OfType<Entry>().Zip(texts))
                entry.Text = text;
        }

        protected static void Click(Page page, string text) => ((IButtonController)Descendants(page).OfType<Button>().Single(b => b.Text == text)).SendClicked();
    }

    // The service replacement in stubs/Service, started once for the test run on a free port.
    public static class Service
    {
        /// <summary>
        /// Runs once, on the first read of Url. It climbs from the test output folder to the one
        /// holding stubs and starts the stub with --no-build, so it must already be built. It kills
        /// the process tree when the test process exits, and blocks until the host logs Now
        /// listening.
        /// </summary>
        static readonly Lazy<string> url = new Lazy<string>(() =>
        {
            var root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root);
            var address = "http://127.0.0.1:" + FreePort();
            var process = Process.Start(new ProcessStartInfo("dotnet", $"run --no-build --project {root}/stubs/Service -- --urls {address}") { RedirectStandardOutput = true });
            AppDomain.CurrentDomain.ProcessExit += (s, e) => process.Kill(true);
            while (!process.StandardOutput.ReadLine().Contains("Now listening"))
            {
            }
            return address;
        });

        public static string Url => url.Value;

        static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped at once so
            // the caller can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // A fixture server on 127.0.0.1 that answers every request with the given status and JSON.
        public static string Fixture(int status, string json)
        {
            var address = $"http://127.0.0.1:{FreePort()}/";
            var listener = new HttpListener();
            // HttpListener prefixes must end in a slash; the returned address has it trimmed so
            // callers can append paths such as /Home/Index.
            listener.Prefixes.Add(address);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    // Any method and path gets the same status and body, one request after
                    // another.
                    var context = await listener.GetContextAsync();
                    context.Response.StatusCode = status;
                    var body = Encoding.UTF8.GetBytes(json);
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            });
            return address.TrimEnd('/');
        }
    }
}
