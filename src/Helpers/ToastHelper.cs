/*
 * Shows long or short Android toasts on the application context. CustomWebView's Toast action
 * chooses between them.
 */
using Android.App;
using Android.Widget;

namespace Valrabex.Mobil.Helpers
{
    public static class ToastHelper
    {
        public static void LongAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
        }

        public static void ShortAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }
    }
}
