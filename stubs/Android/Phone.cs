// The stand-in device's own part: what the phone and its user do to the installed app (launch it,
// press home or back, deliver a push message or a token refresh, tap a notification) and what it
// shows, one line each on standard output. The app's private folder is $ANDROID_APP_DIR.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Android
{
    public static class Phone
    {
        static readonly List<string> lines = new List<string>();

        public static Assembly Package { get; private set; }

        public static string FilesDir => Directory.CreateDirectory(Environment.GetEnvironmentVariable("ANDROID_APP_DIR")
            ?? Path.Combine(Path.GetTempPath(), "android-app")).FullName;

        public static string[] Lines
        {
            get { lock (lines) return lines.ToArray(); }
        }

        public static void Say(string line)
        {
            lock (lines) lines.Add(line);
            Console.WriteLine(line);
        }

        public static void Install(Assembly package) => Package = package;

        // The app's process ends: its notifications stay, what it shows is forgotten.
        public static void Kill()
        {
            Xamarin.Forms.Application.ClearCurrent();
            lock (lines) lines.Clear();
        }

        public static void Launch() => Application.Context.StartActivity(new Intent(Application.Context,
            Package.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)));

        public static void Home() => Xamarin.Forms.Application.Current.SendSleep();

        public static void Back() => Xamarin.Forms.Application.Current.MainPage.SendBackButtonPressed();

        public static void Push(IDictionary<string, string> data)
        {
            var intent = new Intent(Application.Context, typeof(Firebase.Messaging.FirebaseMessagingService));
            foreach (var pair in data)
                intent.PutExtra(pair.Key, pair.Value);
            CreateService<Firebase.Messaging.FirebaseMessagingService>("com.google.firebase.MESSAGING_EVENT").HandleIntent(intent);
        }

        public static void RefreshToken() => CreateService<Firebase.Iid.FirebaseInstanceIdService>("com.google.firebase.INSTANCE_ID_EVENT").OnTokenRefresh();

        public static IReadOnlyDictionary<int, Notification> Notifications => NotificationManager.Shown;

        public static void Tap(int notificationId) => NotificationManager.Tap(notificationId);

        // The web view on the page shown on top.
        public static Webkit.WebView WebView
        {
            get
            {
                var page = (Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.NavigationPage)?.CurrentPage;
                var web = page == null ? null : Screen.Descendants(page).OfType<Xamarin.Forms.WebView>().FirstOrDefault();
                return web != null && WebViewRenderer.Renderers.TryGetValue(web, out var renderer) ? renderer.Control : null;
            }
        }

        static T CreateService<T>(string action) => (T)Activator.CreateInstance(
            Package.GetTypes().Single(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action))));
    }
}
