/*
 * Holds app-wide constants and shared mutable state. This covers the app version sent at login,
 * the lowest accepted server web version, pending notification data and the Firebase device token.
 * It also closes the app by finishing MainActivity.Current.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Net.Http;
using Android.OS;
using Firebase.Iid;
using Valrabex.Mobil.Droid;
using Valrabex.Mobil.ViewModels;
using Xamarin.Forms;

namespace Valrabex.Mobil.Helpers
{
    static class AppHelper
    {
        internal const int AppVersion = 2;
        /// <summary>
        /// UserHelper.Login rejects any server that reports a lower WebVersion.
        /// </summary>
        internal const int MinWebVersion = 15;

        internal static Guid? NotificationId { get; set; }
        internal static string NotificationProfileId { get; set; }
        internal static string DeviceToken => FirebaseInstanceId.Instance.Token;
        internal static List<Guid> PreviousNotifications = new List<Guid>();
        internal static IList<Page> NavigationStack { get; set; }
        /// <summary>
        /// Throws a NullReferenceException if MainActivity has not been created yet, because
        /// Current is still null.
        /// </summary>
        internal static void Exit() => MainActivity.Current.Finish();
    }
}
