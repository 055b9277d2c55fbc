// The Resource class that Android's build makes from Resources/ (ids as aapt assigns them; file
// names are lower-cased for aapt, as Xamarin.Android's build does).
namespace Valrabex.Mobil.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 0x7f020000;
            public const int Mute = 0x7f020001;
            public const int notificationIcon = 0x7f020002;
            public const int ValrabexLogo = 0x7f020003;
        }

        public partial class Layout
        {
            public const int Toolbar = 0x7f030000;
        }

        public partial class String
        {
            public const int ApplicationName = 0x7f040000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f050000;
        }
    }
}
