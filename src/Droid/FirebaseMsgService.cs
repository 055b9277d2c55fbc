/*
 * Turns each incoming Firebase data message into a local notification for the matching stored
 * profile. The payload's profileid selects a profile from SettingHelper. An unknown profile is
 * ignored, and a profile with notifications off is logged off instead. Otherwise it posts a
 * notification that opens SplashActivity with both ids, saves the payload badge to the profile and
 * recomputes the launcher badge from all profiles.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Firebase.Messaging;
using Valrabex.Mobil.Helpers;

namespace Valrabex.Mobil.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMsgService : FirebaseMessagingService
    {
        public override void HandleIntent(Intent intent)
        {
            base.HandleIntent(intent);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);
            ShowNotification(message);
        }

        private async void ShowNotification(RemoteMessage message)
        {
            // The id comes from the clock ticks, taken modulo int.MaxValue so it stays a
            // non-negative int. It is both the notification id and the PendingIntent request code,
            // so UpdateCurrent does not overwrite the extras of an earlier notification.
            var id = (int)(DateTime.Now.Ticks % int.MaxValue);
            var intent = new Intent(this, typeof(SplashActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            // The data keys notificationid, profileid, title, body and badge are read by indexer,
            // so a message missing any of them throws.
            intent.PutExtra("notificationid", message.Data["notificationid"]);
            intent.PutExtra("profileid", message.Data["profileid"]);

            var pendingIntent = PendingIntent.GetActivity(this, id, intent, PendingIntentFlags.UpdateCurrent);

            var profiles = SettingHelper.GetUserProfiles();
            var userNotificationModel = profiles.FirstOrDefault(p => p.ProfileId == message.Data["profileid"]);

            if (userNotificationModel == null || userNotificationModel.ReceiveNotification == false)
            {
                // Only a known profile that has notifications turned off is logged off. Unknown
                // profile ids return with no action.
                if(userNotificationModel != null)
                {
                    UserHelper.Logoff(userNotificationModel);
                }

                return;
            }

            var title = message.Data["title"];

            // The profile name prefix is added only when more than one profile is stored, e.g.
            // "Work - New task".
            if (profiles.Length > 1)
                title = userNotificationModel.ProfileName + " - " + title;

            var notificationSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

            var notificationBuilder = new NotificationCompat.Builder(this, string.Empty)
                    .SetPriority((int)NotificationPriority.Max)
                    .SetSmallIcon(Resource.Drawable.notificationIcon)
                    .SetContentIntent(pendingIntent)
                    .SetContentTitle(title)
                    .SetContentText(message.Data["body"])
                    .SetCategory("All")
                    .SetAutoCancel(true)
                    .SetVibrate(new long[] { 200, 200 })
                    .SetSound(notificationSoundUri);

            NotificationManager notificationManager = NotificationManager.FromContext(this);
            notificationManager.Notify(id, notificationBuilder.Build());

            // The badge is saved before the launcher count is rebuilt, because UpdateIconBadge
            // reads the stored profiles rather than this object.
            userNotificationModel.Badge = int.Parse(message.Data["badge"]);
            await SettingHelper.SaveUserSettings(userNotificationModel);
            NotificationHelper.UpdateIconBadge();
        }
    }
}
