/*
 * Connect signs in the single stored profile and waits for the start page to load. Links clicked
 * in Phone.WebView, or calls on the jsBridge interface, then carry callnative commands whose
 * effects show up as logged lines or page state. Other tests feed navigation events to the WebView
 * directly, to check which addresses go to the browser and when the loading panel hides.
 */
using Android;
using Valrabex.Mobil.ViewModels;
using Valrabex.Mobil.Views;
using Xamarin.Forms;
using Xunit;

namespace Valrabex.Mobil.Tests
{
    public class WebViewTests : DeviceTest
    {
        static MainPage Connect()
        {
            Store("Şirket", serviceUrl: Service.Url);
            Launch<Page>();
            return UntilStartPageLoaded();
        }

        /// <summary>
        /// Counts every load of the start page, so a reload shows as the count rising.
        /// </summary>
        static int StartPagesLoaded() => Phone.Lines.Count(l => l == $"web view loaded: {Service.Url}/Home/Index");

        [Fact]
        public void TheWebAppsCommandsReachTheirResults()
        {
            var page = Connect();
            var web = Phone.WebView;

            // duration=long makes the toast Long; without it the toast is Short, as in the other
            // tests.
            web.Click("callnative?m=Toast&message=Merhaba&duration=long");
            UntilSaw("toast (Long): Merhaba");
            web.Click("callnative?m=Alert&title=Bilgi&message=Merhaba");
            UntilSaw("alert: Bilgi: Merhaba");
            web.Click("callnative?m=ShowLoading");
            Until(() => page.IsLoading);
            web.Click("callnative?m=HideLoading");
            Until(() => !page.IsLoading);
            web.Click("callnative?m=ClearNotifications");
            UntilSaw("notifications cleared");
            web.Click("callnative?m=CallNumber&number=4440000");
            UntilSaw("opened: tel:4440000");
            // CurrentUrl records the address and OpenLastUrl then loads it. Id 1 matches no
            // notification, so the service shows the plain list.
            web.Click("callnative?m=CurrentUrl&url=" + Uri.EscapeDataString(Service.Url + "/Home/Index/1"));
            page.OpenLastUrl();
            UntilSaw($"web view loaded: {Service.Url}/Home/Index/1");
            web.Click("callnative?m=Close");
            UntilSaw("finished: MainActivity");
        }

        [Fact]
        public void CommandValuesAreUnescaped()
        {
            Connect();

            // The escaped message holds a space, &, = and ?, which must come back as typed instead
            // of splitting the query.
            Phone.WebView.Click("callnative?m=Toast&message=" + Uri.EscapeDataString("Merhaba dünya & =?"));

            UntilSaw("toast (Short): Merhaba dünya & =?");
        }

        [Fact]
        public void AMalformedCommandIsDropped()
        {
            Connect();

            // "callnative?m" has no value; the next command still working shows it was dropped
            // without breaking command handling.
            Phone.WebView.Click("callnative?m");
            Phone.WebView.Click("callnative?m=Toast&message=Merhaba");

            UntilSaw("toast (Short): Merhaba");
        }

        [Fact]
        public void LogoffGoesBackToTheList()
        {
            Connect();

            Phone.WebView.Click("callnative?m=Logoff");

            var list = Until(() => Top as ProfilePage);
            // The badge refresh that MainPage starts on leaving ends with the list reloaded.
            Until(() => ((UserModel[])Descendants(list).OfType<ListView>().Single().ItemsSource).Single().Badge == 2);
        }

        [Fact]
        public void ReLoginOpensTheStartPageAgain()
        {
            Connect();
            var before = StartPagesLoaded();

            Phone.WebView.Click("callnative?m=ReLogin");

            Until(() => StartPagesLoaded() > before);
        }

        [Fact]
        public void AFailedReLoginAlertsAndOpensTheEditPage()
        {
            var page = Connect();
            // ActiveUser is the profile MainPage holds, so the changed password makes ReLogin fail
            // with the service's 401.
            page.ActiveUser.Password = "yanlış";
            // No badge refresh on leaving, so nothing is left running after the test.
            page.ActiveUser.ReceiveNotification = false;

            Phone.WebView.Click("callnative?m=ReLogin");

            UntilSaw("alert: Giriş: Kullanıcı Kodu veya Şifre hatalı!");
            Assert.Equal("Şirket", Until(() => Top as ProfileDetailPage).Title);
        }

        [Fact]
        public void OnlyLinksOffTheServiceOpenInTheBrowser()
        {
            var page = Connect();
            var web = Descendants(page).OfType<WebView>().Single();

            Phone.WebView.Click("http://elsewhere.example/");
            UntilSaw("opened: http://elsewhere.example/");
            Assert.Equal(Service.Url + "/Home/Index", Phone.WebView.Url);

            // A file URL, a javascript URL and the service's own address in upper case all stay in
            // the web view, so the service match ignores case. Only the first, off-service link
            // went to the browser.
            foreach (var url in new[] { "file:///android_asset/", "javascript:void(0)", Service.Url.ToUpper() + "/HOME/INDEX" })
            {
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                web.SendNavigating(args);
                Assert.False(args.Cancel);
            }
            Assert.Single(Phone.Lines, l => l.StartsWith("opened:"));
        }

        [Fact]
        public void AFileNavigationKeepsTheLoadingPanelUp()
        {
            var page = Connect();
            Phone.WebView.Click("callnative?m=ShowLoading");
            Until(() => page.IsLoading);

            // A successful navigation to a file URL must not hide the loading panel that
            // ShowLoading raised.
            Descendants(page).OfType<WebView>().Single().SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage,
                new UrlWebViewSource { Url = "file:///android_asset/" }, "file:///android_asset/", WebNavigationResult.Success));

            Assert.True(page.IsLoading);
        }

        [Fact]
        public void AFailedLoadAlerts()
        {
            Store("Alfa");
            Store("Beta");
            var list = Launch<ProfilePage>();
            // The MainPage is built by hand with an unreachable start address and told to load
            // before it is pushed, so the failed load must still alert.
            var page = new MainPage(new UserModel { ServiceUrl = Unreachable, StartUrl = Unreachable + "/Home/Index" });
            page.OpenStartUrl();

            list.Navigation.PushAsync(page);

            UntilSaw("alert: Bağlantı: Sunucuya bağlanılamadı!");
        }

        [Fact]
        public void TheBackButtonIsHandedToThePage()
        {
            Connect();

            Phone.Back();

            // The back key goes to the page's DeviceBackPressed script, which the service page
            // defines, instead of popping MainPage.
            UntilSaw("eval: DeviceBackPressed();");
            Assert.IsType<MainPage>(Top);
        }

        [Fact]
        public void APlainStartUrlIsLoaded()
        {
            // A StartUrl that is only a path, with an empty MainUrl, is loaded against the
            // profile's ServiceUrl.
            var fixture = Service.Fixture(200, "{\"Success\":true,\"WebVersion\":15,\"StartUrl\":\"/Home/Index\",\"MainUrl\":\"\",\"AppUrl\":\"\"}");
            Store("Alfa", serviceUrl: fixture);
            Store("Beta");
            var list = Launch<ProfilePage>();

            Descendants(list).OfType<ListView>().Single().NotifyRowTapped(0);

            UntilSaw($"web view loaded: {fixture}/Home/Index");
        }

        [Fact]
        public void ThePageCallsTheBridge()
        {
            Connect();
            var web = Phone.WebView;

            // The same commands as the links, given as the query part without callnative.
            web.CallInterface("jsBridge", "invokeAction", "m=Toast&message=Merhaba");
            UntilSaw("toast (Short): Merhaba");
            web.CallInterface("jsBridge", "invokeAction", "m=ClearNotifications");
            UntilSaw("notifications cleared");
            web.CallInterface("jsBridge", "invokeAction", "m=CallNumber&number=4440000");
            UntilSaw("opened: tel:4440000");
            web.CallInterface("jsBridge", "invokeAction", "m=Close");
            UntilSaw("finished: MainActivity");
        }
    }
}
