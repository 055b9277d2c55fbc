/*
 * Receives Firebase instance-ID token refresh events. The handler only reads the current token
 * through AppHelper and writes it to the debug log.
 */
using Android.App;
using Android.Util;
using Firebase.Iid;
using Valrabex.Mobil.Helpers;

namespace Valrabex.Mobil.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "FirebaseIIDService";

        public override void OnTokenRefresh()
        {
            var refreshedToken = AppHelper.DeviceToken;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
        }
    }
}
