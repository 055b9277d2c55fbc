// Stand-in for Android's own classes (Android.App, Android.Content, Android.OS, Android.Util,
// Android.Media, Android.Net, Android.Widget) and Android.Support.V4.App.NotificationCompat:
// only the members that src/ calls. What a user would see is written through Phone.Say.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public class Activity : Context
    {
        public Intent Intent { get; private set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

        internal void Create(Intent intent)
        {
            Intent = intent;
            // OnCreate always gets a null bundle here, where Android passes the saved state when
            // it recreates an activity.
            OnCreate(null);
        }

        /// <summary>
        /// Finish only writes a line in this stub; on Android it closes the activity.
        /// </summary>
        public void Finish() => Phone.Say("finished: " + GetType().Name);
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Service : Context { }

    public class Notification
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        internal PendingIntent ContentIntent;
        internal bool AutoCancel;
    }

    public class NotificationManager
    {
        static readonly NotificationManager manager = new NotificationManager();
        readonly Dictionary<int, Notification> shown = new Dictionary<int, Notification>();

        public static NotificationManager FromContext(Context context) => manager;

        internal static IReadOnlyDictionary<int, Notification> Shown => manager.shown;

        public void Notify(int id, Notification notification)
        {
            lock (shown) shown[id] = notification;
            Phone.Say($"notification {id}: {notification.Title}: {notification.Text}");
        }

        public void CancelAll()
        {
            lock (shown) shown.Clear();
            Phone.Say("notifications cleared");
        }

        internal static void Tap(int id)
        {
            var notification = Shown[id];
            if (notification.AutoCancel)
                lock (manager.shown) manager.shown.Remove(id);
            notification.ContentIntent.Send();
        }
    }

    public class PendingIntent
    {
        readonly Context context;
        readonly Intent intent;

        PendingIntent(Context context, Intent intent)
        {
            this.context = context;
            this.intent = intent;
        }

        /// <summary>
        /// The request code and flags are ignored here; on Android, UpdateCurrent makes a matching
        /// pending intent take the new intent's extras.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

        public void Send() => context.StartActivity(intent);
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 134217728 }

    public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }
}

namespace Android.Content
{
    public class Context
    {
        // Creates the activity, hands it its intent and calls OnCreate, as Android does.
        public void StartActivity(Intent intent) => ((Android.App.Activity)Activator.CreateInstance(intent.Component)).Create(intent);
    }

    public class Intent
    {
        internal readonly Dictionary<string, string> Extras = new Dictionary<string, string>();

        public Intent(Context packageContext, Type type) { Component = type; }

        internal Type Component { get; }

        /// <summary>
        /// The flags are dropped in this stub, so ClearTop has none of its Android effect of
        /// finishing the activities above the target.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var value) ? value : null;
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 67108864 }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Navigation = 64, Orientation = 128, ScreenLayout = 256,
        UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048, FontScale = 1073741824
    }
}

namespace Android.OS
{
    public class Bundle { }
}

namespace Android.Util
{
    public static class Log
    {
        public static void Debug(string tag, string msg) => Phone.Say($"D/{tag}: {msg}");
    }
}

namespace Android.Net
{
    public class Uri
    {
        internal Uri(string value) { Value = value; }
        internal string Value { get; }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => new Android.Net.Uri("content://settings/system/notification_sound");
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast
    {
        string text;
        ToastLength duration;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text, duration = duration };

        public void Show() => Phone.Say($"toast ({duration}): {text}");
    }
}

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Android.App.Notification notification = new Android.App.Notification();

            public Builder(Context context, string channelId) { }

            /// <summary>
            /// These five setters keep nothing here, so the notification gets no priority, icon,
            /// category, vibration or sound, unlike on Android.
            /// </summary>
            public Builder SetPriority(int priority) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetCategory(string category) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Android.App.Notification Build() => notification;
        }
    }
}
