/*
 * Drives the installed app against the running service replacement and against one-answer fixture
 * servers, checking each way a profile connects and how a failed sign-in is reported. Tests seed
 * profiles with Store, launch the app, then poll for the page on top, the web view's HTML or
 * logged lines. UserHelper is also called directly to see how it reads the service's JSON for
 * login, notification count and logoff.
 */
using Android;
using Valrabex.Mobil.Helpers;
using Valrabex.Mobil.ViewModels;
using Valrabex.Mobil.Views;
using Xamarin.Forms;
using Xunit;

namespace Valrabex.Mobil.Tests
{
    public class ConnectTests : DeviceTest
    {
        /// <summary>
        /// Waits for the start page and checks that its h1 is the default user name Store uses,
        /// HTML-encoded by the service.
        /// </summary>
        static MainPage UntilAysesStartPage()
        {
            var page = UntilStartPageLoaded();
            Assert.Contains("<h1>ayse</h1>", Phone.WebView.Html);
            return page;
        }

        /// <summary>
        /// Two extra profiles pointing at the unreachable address are stored first, so the launch
        /// stops on the list instead of connecting at once as a single profile does. The new
        /// profile's entries are then filled as name, user name, password and service URL.
        /// </summary>
        static ProfileDetailPage AddProfile(string serviceUrl)
        {
            Store("Alfa");
            Store("Beta");
            Launch<ProfilePage>();
            TapToolbar(Top, "Ekle");
            var page = Until(() => Top as ProfileDetailPage);
            Fill(page, "Gamma", "ayse", "1234", serviceUrl);
            Click(page, "Kaydet");
            UntilSaw("toast (Short): Kaydedildi");
            return page;
        }

        [Fact]
        public void WithOneProfileTheLaunchConnects()
        {
            Store("Şirket", serviceUrl: Service.Url);

            Launch<Page>();

            UntilAysesStartPage();
        }

        [Fact]
        public void TappingAProfileConnects()
        {
            Store("Alfa", serviceUrl: Service.Url);
            Store("Beta");
            var list = Launch<ProfilePage>();

            // Row 0 is Alfa because the list is sorted by profile name, and Alfa is the profile
            // that points at the service.
            Descendants(list).OfType<ListView>().Single().NotifyRowTapped(0);

            UntilAysesStartPage();
        }

        [Fact]
        public void ConnectOnTheDetailPageConnects()
        {
            var page = AddProfile(Service.Url);

            TapToolbar(page, "Bağlan");

            UntilAysesStartPage();
        }

        [Fact]
        public void AFailedConnectFromTheListOpensTheEditPageWithTheMessage()
        {
            // The service replacement answers the wrong password with 401, which the app reports
            // as the alert below before opening that profile's edit page.
            Store("Alfa", password: "yanlış", serviceUrl: Service.Url);
            Store("Beta");
            var list = Launch<ProfilePage>();

            Descendants(list).OfType<ListView>().Single().NotifyRowTapped(0);

            UntilSaw("alert: Giriş: Kullanıcı Kodu veya Şifre hatalı!");
            Assert.Equal("Alfa", Until(() => Top as ProfileDetailPage).Title);
            Until(() => !list.IsLoading);
        }

        [Fact]
        public void AFailedConnectOnTheDetailPageShowsTheMessageThere()
        {
            // Port 9 refuses the connection, which gives a different alert from a wrong password,
            // and the detail page stays on top.
            var page = AddProfile(Unreachable);

            TapToolbar(page, "Bağlan");

            UntilSaw("alert: Giriş: Servis Adresi hatalı veya servise erişilemiyor!");
            Until(() => !page.IsLoading);
            Assert.Same(page, Top);
        }

        [Fact]
        public void LeavingTheWebAppStoresTheBadgeAndReloadsTheList()
        {
            var profile = Store("Alfa", serviceUrl: Service.Url);
            Store("Beta");
            var list = Launch<ProfilePage>();
            list.Login(profile);
            var page = UntilAysesStartPage();

            // Badge 2 is the service's unread count for the default account, the same 2 that
            // NotificationCountAndLogoffAnswerFromTheService asserts.
            page.Navigation.PopAsync();

            Until(() => SettingHelper.GetUserProfiles().Single(p => p.ProfileId == profile.ProfileId).Badge == 2);
            Until(() => ((UserModel[])Descendants(list).OfType<ListView>().Single().ItemsSource).Any(p => p.Badge == 2));
        }

        /// <summary>
        /// Each row gives a fixture status, its JSON and the message Login must return with a null
        /// user. A 500 gives the app's fallback text, and Success false passes the service's Error
        /// through. A WebVersion of 14, or none at all, counts as an outdated service; the
        /// replacement sends 15 by default.
        /// </summary>
        [Theory]
        [InlineData(500, "{}", "Giriş işlemi esnasında hata oluştur! Daha sonra tekrar deneyiniz.")]
        [InlineData(200, "{\"Success\":false,\"Error\":\"Hesap kilitli.\"}", "Hesap kilitli.")]
        [InlineData(200, "{\"Success\":true,\"WebVersion\":14,\"StartUrl\":\"x\",\"MainUrl\":\"x\"}", "Erişmeye çalıştığınız servis güncel değil! Lütfen sistem yönetisinden Valrabex uygulamalarını güncellemesini isteyiniz.")]
        [InlineData(200, "{\"Success\":true,\"StartUrl\":\"x\",\"MainUrl\":\"x\"}", "Erişmeye çalıştığınız servis güncel değil! Lütfen sistem yönetisinden Valrabex uygulamalarını güncellemesini isteyiniz.")]
        public void LoginFailsWithTheServicesMessage(int status, string json, string message)
        {
            var user = new UserModel { UserName = "ayse", Password = "1234", ServiceUrl = Service.Fixture(status, json), ReceiveNotification = true };

            Assert.Equal((null, message), UserHelper.Login(user).Result);
        }

        [Fact]
        public void LoginKeepsTheStartIdAndRewritesTheStartUrlOntoTheServiceUrl()
        {
            var user = new UserModel { UserName = "ayse", Password = "1234", ServiceUrl = Service.Url };
            Assert.NotNull(UserHelper.Login(user).Result.user.StartId);

            var fixture = Service.Fixture(200, "{\"Success\":true,\"WebVersion\":15,\"StartUrl\":\"http://inside:8080/app/Home/Index\",\"MainUrl\":\"http://inside:8080/app\",\"AppUrl\":\"http://inside:8080/app\"}");
            var rewritten = UserHelper.Login(new UserModel { UserName = "ayse", Password = "1234", ServiceUrl = fixture + "/" }).Result.user;

            Assert.Null(rewritten.StartId);
            Assert.Equal(fixture + "/Home/Index", rewritten.StartUrl);
            Assert.Equal(fixture, rewritten.ServiceUrl);
            Assert.Equal("http://inside:8080/app", rewritten.AppUrl);
        }

        [Fact]
        public void NotificationCountAndLogoffAnswerFromTheService()
        {
            var user = new UserModel { UserName = "ayse", Password = "1234", ServiceUrl = Service.Url, ReceiveNotification = true };

            // The second user has no password and sets no ReceiveNotification, yet gets 0 rather
            // than the null that a refused or unreachable request gives.
            Assert.Equal(2, UserHelper.GetNotificationCount(user).Result);
            Assert.Equal(0, UserHelper.GetNotificationCount(new UserModel { UserName = "ayse", ServiceUrl = Service.Url }).Result);
            Assert.Null(UserHelper.GetNotificationCount(new UserModel { UserName = "ayse", Password = "x", ServiceUrl = Service.Url }).Result);
            Assert.Null(UserHelper.GetNotificationCount(new UserModel { UserName = "ayse", Password = "1234", ServiceUrl = Unreachable }).Result);

            // Login registers this device with the service, so the first Logoff removes it and
            // reports true, and the second finds nothing and reports false.
            UserHelper.Login(user).Wait();
            Assert.True(UserHelper.Logoff(user).Result);
            Assert.False(UserHelper.Logoff(user).Result);
        }
    }
}
