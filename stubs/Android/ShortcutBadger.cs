// Stand-in for ShortcutBadger (XamarinShortcutBadger): the count on the launcher icon.
using Android;
using Android.Content;

namespace XamarinShortcutBadger
{
    public static class ShortcutBadger
    {
        public static bool ApplyCount(Context context, int badgeCount)
        {
            Phone.Say("icon badge: " + badgeCount);
            return true;
        }
    }
}
