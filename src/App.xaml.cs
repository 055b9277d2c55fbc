/*
 * Root application object: it wraps the start page in a navigation page and sends each incoming
 * notification either to an open main page of the same profile or back to the profile page for a
 * new login. On sleep it saves Android's page stack and updates badges. Notification data passes
 * through static AppHelper fields, so OnStart can replay one received before launch.
 */
using Valrabex.Mobil.Helpers;
using Valrabex.Mobil.ViewModels;
using Valrabex.Mobil.Views;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valrabex.Mobil
{
    public partial class App : Application
    {
        public const string AppName = "Valrabex Mobil";

        static public new App Current => Application.Current as App;
        /// <summary>
        /// The getter unwraps the NavigationPage the setter creates, so it returns the root page
        /// rather than the wrapper.
        /// </summary>
        public new Page MainPage { get { return (base.MainPage as NavigationPage).RootPage; } private set { base.MainPage = new NavigationPage(value); } }

        /// <summary>
        /// Topmost page on the stack, or null when the stack is empty.
        /// </summary>
        public Page ActivePage => MainPage?.Navigation.NavigationStack.LastOrDefault();

        public App()
        {
            InitializeComponent();
            AppHelper.NavigationStack = null;
        }

        public async void ShowNotification(Guid notificationId, string profileId)
        {
            // The same profile is already open, so the notification is shown in place without
            // navigating.
            if (ActivePage is MainPage && (ActivePage as MainPage).ActiveUser.ProfileId == profileId)
            {
                (ActivePage as MainPage).ShowNotification(notificationId);
            }
            else
            {
                // Otherwise it returns to the root profile page and logs in with that profile's
                // settings, and the stored NotificationId carries the notification through the
                // login.
                await MainPage.Navigation.PopToRootAsync();

                AppHelper.NotificationId = notificationId;
                ProfilePage page = MainPage as ProfilePage;
                UserModel userSetting = await SettingHelper.GetUserSettings(profileId);
                page.Login(userSetting);
            }
        }

        protected override void OnStart()
        {
            MainPage = new ProfilePage();

            if (AppHelper.NotificationId != null)
            {
                ShowNotification(AppHelper.NotificationId.Value, AppHelper.NotificationProfileId);
            }
        }

        protected override async void OnSleep()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                AppHelper.NavigationStack = MainPage.Navigation.NavigationStack.ToList();
                // Starts at 1, so the root page keeps its parent and only the pages above it are
                // detached.
                for (int i = 1; i < AppHelper.NavigationStack.Count; i++)
                {
                    AppHelper.NavigationStack[i].Parent = null;
                }
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                if (ActivePage is MainPage && (ActivePage as MainPage).ActiveUser.ReceiveNotification)
                    await UserHelper.UpdateUserBadge((ActivePage as MainPage).ActiveUser);
            }

            // Runs on every platform, after the platform-specific step.
            NotificationHelper.UpdateIconBadge();
        }

        protected override void OnResume()
        {
        }
    }
}
