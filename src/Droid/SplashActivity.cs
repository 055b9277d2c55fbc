/*
 * Routes a launch or a tapped notification: it reads the notification and profile ids from the
 * intent, then either parks them in AppHelper and starts MainActivity when no app is loaded yet,
 * or hands them straight to the running app.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Valrabex.Mobil.Helpers;

namespace Valrabex.Mobil.Droid
{
    [Activity(Label = "@string/ApplicationName", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var notificationId = Intent.GetStringExtra("notificationid");
            var profileId = Intent.GetStringExtra("profileid");

            if (App.Current == null)
            {
                // App.OnStart reads these once MainActivity has loaded the app.
                AppHelper.NotificationId = notificationId == null ? default(Guid?) : Guid.Parse(notificationId);
                AppHelper.NotificationProfileId = profileId;
                StartActivity(new Intent(this, typeof(MainActivity)));
            }
            else if (notificationId != null)
            {
                App.Current.ShowNotification(Guid.Parse(notificationId), profileId);
            }

            // Closes the splash on all three paths, including when the app is running and no
            // notification id came.
            Finish();
        }
    }
}
