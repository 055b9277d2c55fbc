/*
 * Checks what the app does with pushed data messages. Push hands Phone a message for a stored
 * profile, Shown waits for the single notification it produced, and tests then tap it, read logged
 * lines or read stored badges. Taps are tried with the app closed, while that profile's web app is
 * shown, and while another page is shown. Each tap must end on MainPage for the pushed profile,
 * showing the service's page for NotificationId.
 */
using Android;
using Firebase.Iid;
using Valrabex.Mobil.Helpers;
using Valrabex.Mobil.Views;
using Xamarin.Forms;
using Xunit;

namespace Valrabex.Mobil.Tests
{
    public class NotificationTests : DeviceTest
    {
        // mehmet's notification in stubs/Service/users.json.
        const string NotificationId = "9a8b7c6d-5e4f-4a3b-8c2d-1e0f9a8b7c62";

        /// <summary>
        /// profileid picks the stored profile the message is for, and badge becomes that profile's
        /// stored badge count.
        /// </summary>
        static void Push(ViewModels.UserModel profile, string title = "Hoş geldiniz", string badge = "1") => Phone.Push(new Dictionary<string, string>
        {
            ["notificationid"] = NotificationId, ["profileid"] = profile.ProfileId, ["title"] = title, ["body"] = "Hesabınız açıldı.", ["badge"] = badge
        });

        /// <summary>
        /// Waits until one notification is shown and returns its id, which Phone.Tap takes and
        /// which appears in the logged line.
        /// </summary>
        static int Shown() => Until(() => Phone.Notifications.Keys.SingleOrDefault());

        static void UntilNotificationOpened(ViewModels.UserModel profile)
        {
            var page = Until(() => Top as MainPage);
            Assert.Equal(profile.ProfileId, page.ActiveUser.ProfileId);
            // The h2 comes from the service replacement's own record of NotificationId, which it
            // renders only when the page it serves is given that id.
            Until(() => Phone.WebView?.Html?.Contains("<h2>Hoş geldiniz</h2>"));
        }

        [Fact]
        public void AMessageIsShownWithTheProfileNameAndTheBadgesAreStoredAndSummed()
        {
            var alfa = Store("Alfa");
            Store("Beta", badge: 2);

            Push(alfa, badge: "4");

            // With two profiles stored, the title is prefixed with the profile name, and the icon
            // badge sums the stored badges: 4 for Alfa plus 2 for Beta.
            UntilSaw($"notification {Shown()}: Alfa - Hoş geldiniz: Hesabınız açıldı.");
            Until(() => SettingHelper.GetUserProfiles().Single(p => p.ProfileId == alfa.ProfileId).Badge == 4);
            UntilSaw("icon badge: 6");
        }

        [Fact]
        public void WithOneProfileTheTitleIsNotPrefixed()
        {
            Push(Store("Alfa"));

            UntilSaw($"notification {Shown()}: Hoş geldiniz: Hesabınız açıldı.");
        }

        [Fact]
        public void AMessageForAnUnknownOrMutedProfileShowsNothingAndTheMutedOneSignsOff()
        {
            // The direct Login registers this device for the muted profile's account, so the app's
            // sign-off has a registration to remove.
            var muted = Store("Alfa", userName: "mehmet", password: "abcd", serviceUrl: Service.Url, notifications: false);
            Assert.Null(UserHelper.Login(new ViewModels.UserModel { UserName = "mehmet", Password = "abcd", ServiceUrl = Service.Url, ReceiveNotification = true }).Result.error);

            // No stored profile has this ProfileId.
            Push(new ViewModels.UserModel { ProfileId = "başka" });
            Push(muted);

            // The muted profile's device registration is gone once the message has been handled.
            Until(() => !UserHelper.Logoff(muted).Result);
            Assert.Empty(Phone.Notifications);
            Assert.DoesNotContain(Phone.Lines, l => l.StartsWith("notification"));
        }

        [Fact]
        public void ATapWhileTheAppIsClosedStartsItAndSignsInWithTheNotification()
        {
            var alfa = Store("Alfa", userName: "mehmet", password: "abcd", serviceUrl: Service.Url);
            Store("Beta");
            Push(alfa);

            Phone.Tap(Shown());

            UntilNotificationOpened(alfa);
            // The tapped notification is gone once it has been opened.
            Assert.Empty(Phone.Notifications);
        }

        [Fact]
        public void ATapWhileTheProfilesWebAppIsShownOpensTheNotificationThere()
        {
            var alfa = Store("Alfa", userName: "mehmet", password: "abcd", serviceUrl: Service.Url);
            Store("Beta");
            Launch<ProfilePage>().Login(alfa);
            var page = UntilStartPageLoaded();
            Push(alfa);

            Phone.Tap(Shown());

            // The notification opens in the page already shown, through a GET of /Home/Index/{id}
            // that the session cookie from the first load lets through.
            UntilSaw($"web view loaded: {Service.Url}/Home/Index/{NotificationId}");
            UntilNotificationOpened(alfa);
            Assert.Same(page, Top);
        }

        [Fact]
        public void ATapWhileAnotherPageIsShownGoesBackToTheListAndSignsIn()
        {
            var alfa = Store("Alfa", userName: "mehmet", password: "abcd", serviceUrl: Service.Url);
            Store("Beta");
            var list = Launch<ProfilePage>();
            TapToolbar(list, "?");
            Until(() => Top as AboutPage);
            Push(alfa);

            Phone.Tap(Shown());

            UntilNotificationOpened(alfa);
            // The about page has been popped: the stack is the list with MainPage on it.
            Assert.Equal(new Page[] { list, Top }, list.Navigation.NavigationStack);
        }

        [Fact]
        public void ATokenRefreshIsLogged()
        {
            Phone.RefreshToken();

            UntilSaw("D/FirebaseIIDService: Refreshed token: " + FirebaseInstanceId.Instance.Token);
        }

        [Fact]
        public void SleepKeepsTheStackDetachesThePagesAboveTheRootAndUpdatesTheIconBadge()
        {
            Store("Alfa", badge: 3);
            Store("Beta", badge: 4, notifications: false);
            var list = Launch<ProfilePage>();
            TapToolbar(list, "?");
            var about = Until(() => Top as AboutPage);

            // Beta has notifications off, so its badge 4 is left out and the icon shows only
            // Alfa's 3. The about page stays in the stored stack but is detached from the list.
            Phone.Home();

            Assert.Equal(new Page[] { list, about }, AppHelper.NavigationStack);
            Assert.NotNull(list.Parent);
            Assert.Null(about.Parent);
            UntilSaw("icon badge: 3");
        }

        [Fact]
        public void ClearNotificationsRemovesEveryNotificationShown()
        {
            var alfa = Store("Alfa");
            Push(alfa, "Bir");
            Push(alfa, "İki");
            Until(() => Phone.Notifications.Count == 2);

            NotificationHelper.ClearNotifications();

            Assert.Empty(Phone.Notifications);
        }
    }
}
