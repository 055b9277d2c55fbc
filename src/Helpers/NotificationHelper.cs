/*
 * Wraps Android notification and launcher-badge operations that use the application context.
 */
using System.Linq;
using Android.App;
using Valrabex.Mobil.ViewModels;
using XamarinShortcutBadger;

namespace Valrabex.Mobil.Helpers
{
    public static class NotificationHelper
    {
        public static void ClearNotifications()
        {
            NotificationManager notificationManager = NotificationManager.FromContext(Application.Context);
            notificationManager.CancelAll();
        }

        public static void UpdateIconBadge()
        {
            // Only profiles with notifications on are counted. For example, badges 3 and 2 with
            // the second profile muted give 3. The counts come from the account store, so callers
            // must save badge changes first.
            var count = SettingHelper.GetUserProfiles().Where(p => p.ReceiveNotification).Sum(p => p.Badge);
            ShortcutBadger.ApplyCount(Application.Context, count);
        }
    }
}
