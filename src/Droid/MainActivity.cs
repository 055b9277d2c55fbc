/*
 * Hosts the Xamarin.Forms app in an activity that is not the launcher. It publishes the running
 * instance through the static Current property, which AppHelper.Exit uses to finish it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

using Xamarin.Forms.Platform.Android;


namespace Valrabex.Mobil.Droid
{
    [Activity(Label = "@string/ApplicationName", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.Mcc | ConfigChanges.Mnc | ConfigChanges.Locale | ConfigChanges.Touchscreen | ConfigChanges.Navigation | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize | ConfigChanges.FontScale)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity Current { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            // ToolbarResource is set before base.OnCreate so the Forms AppCompat activity can use
            // it.
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            // Current is set before the Forms app loads, so code that runs during LoadApplication
            // can already reach this activity.
            MainActivity.Current = this;

            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }
    }
}
