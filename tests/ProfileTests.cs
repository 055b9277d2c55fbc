/*
 * Exercises the profile list and edit page through their controls. Act opens a row's context
 * action, and Fill and Click work the edit page. Results are read back from SettingHelper, the
 * list's ItemsSource or logged lines. Some tests sign in directly with UserHelper.Login first,
 * then use Logoff to see whether the app already signed the device off.
 */
using Android;
using Valrabex.Mobil.Helpers;
using Valrabex.Mobil.ViewModels;
using Valrabex.Mobil.Views;
using Xamarin.Auth;
using Xamarin.Forms;
using Xunit;

namespace Valrabex.Mobil.Tests
{
    public class ProfileTests : DeviceTest
    {
        static void Act(ProfilePage page, int row, string action)
        {
            // Rows count in the list's sorted order, so row 0 is the profile whose name sorts
            // first, not the first one stored.
            var cell = (ViewCell)((ITemplatedItemsView<Cell>)Descendants(page).OfType<ListView>().Single()).TemplatedItems[row];
            ((IMenuItemController)cell.ContextActions.Single(m => m.Text == action)).Activate();
        }

        [Fact]
        public void LaunchListsTheStoredProfilesByNameWithBadgeAndMute()
        {
            Store("Beta", notifications: false);
            Store("Alfa", badge: 3);

            var page = Launch<ProfilePage>();

            Assert.Equal("Bağlantılar", page.Title);
            // Beta was stored first, yet the list is ordered by profile name.
            Assert.Equal(new[] { "Alfa", "Beta" }, page.Profiles.Select(p => p.ProfileName));
            // A row shows the name, "user name - service URL", then the badge number. A profile
            // with notifications off shows the mute image in the badge's place.
            UntilSaw($"  row: Alfa | ayse - {Unreachable} | 3");
            UntilSaw($"  row: Beta | ayse - {Unreachable} | File: Mute.png");
        }

        [Fact]
        public void AddChecksTheFieldsAndTheNameThenSavesAndSignsIn()
        {
            Launch<ProfilePage>();
            TapToolbar(Top, "Ekle");
            var page = Until(() => Top as ProfileDetailPage);

            Click(page, "Kaydet");
            UntilSaw("alert: Hata: Profil bilgilerini eksiksiz girmelisiniz.");

            // Ofis is stored while the page is open, and saving "ofis" clashes with it, so the
            // name check ignores case.
            Store("Ofis");
            Fill(page, "ofis", "ayse", "1234", Service.Url);
            Click(page, "Kaydet");
            UntilSaw("alert: Hata: Aynı ada sahip başka bir profil mevcut!");

            // Only the name entry changes; the other fields keep what the previous Fill typed.
            Fill(page, "Ev");
            Click(page, "Kaydet");
            UntilSaw("toast (Short): Kaydedildi");
            var stored = SettingHelper.GetUserProfiles().Single(p => p.ProfileName == "Ev");
            // The saved profile keeps the id the page holds, and the page then offers Bağlan and a
            // visible Sil, as it does for an existing profile.
            Assert.Equal(page.ProfileInfo.ProfileId, stored.ProfileId);
            Assert.Contains(page.ToolbarItems, t => t.Text == "Bağlan");
            Assert.True(Descendants(page).OfType<Button>().Single(b => b.Text == "Sil").IsVisible);
            // Signed in with this device's token: the service knows the device until it signs off.
            Until(() => UserHelper.Logoff(stored).Result);
        }

        [Fact]
        public void ASaveThatTheStoreRefusesIsShownAsAnError()
        {
            // A directory takes the name accounts.json in the app's files folder, so the write
            // there fails; the save must end in an error alert and no toast.
            Directory.CreateDirectory(Path.Combine(Phone.FilesDir, "accounts.json"));
            Launch<ProfilePage>();
            TapToolbar(Top, "Ekle");
            var page = Until(() => Top as ProfileDetailPage);

            Fill(page, "Ev", "ayse", "1234", Unreachable);
            Click(page, "Kaydet");

            Until(() => Phone.Lines.Any(l => l.StartsWith("alert: Hata: ")));
            Assert.DoesNotContain("toast (Short): Kaydedildi", Phone.Lines);
        }

        [Fact]
        public void SavingWithNotificationsOffSignsOffAndClearsTheBadge()
        {
            var profile = Store("Ev", serviceUrl: Service.Url, badge: 2);
            Store("İş");
            // Login registers the device first, so the final Logoff check shows whether saving
            // with the switch off signed the device off.
            Assert.Null(UserHelper.Login(profile).Result.error);
            Launch<ProfilePage>();
            Act((ProfilePage)Top, 0, "Düzenle");
            var page = Until(() => Top as ProfileDetailPage);

            Descendants(page).OfType<Switch>().Single().IsToggled = false;
            Click(page, "Kaydet");

            UntilSaw("toast (Short): Kaydedildi");
            var stored = SettingHelper.GetUserProfiles().Single(p => p.ProfileId == profile.ProfileId);
            Assert.False(stored.ReceiveNotification);
            Assert.Equal(0, stored.Badge);
            Until(() => !UserHelper.Logoff(profile).Result);
        }

        [Fact]
        public void EditStoresTheChangesUnderTheSameId()
        {
            var alfa = Store("Alfa");
            Store("Beta");
            var list = Launch<ProfilePage>();

            Act(list, 0, "Düzenle");
            var page = Until(() => Top as ProfileDetailPage);
            Assert.Equal("Alfa", page.Title);
            // Only the first two entries change: the name stays Alfa and the user name is
            // replaced.
            Fill(page, "Alfa", "mehmet");
            Click(page, "Kaydet");

            UntilSaw("toast (Short): Kaydedildi");
            var stored = SettingHelper.GetUserProfiles();
            // Still two profiles: the edit replaced Alfa's record under its ProfileId instead of
            // adding a new one.
            Assert.Equal(2, stored.Length);
            Assert.Equal("mehmet", stored.Single(p => p.ProfileId == alfa.ProfileId).UserName);
        }

        [Fact]
        public void DeleteFromTheListSignsOffRemovesAndReloads()
        {
            var alfa = Store("Alfa", serviceUrl: Service.Url);
            Store("Beta");
            Assert.Null(UserHelper.Login(alfa).Result.error);
            var page = Launch<ProfilePage>();

            // Row 0 is Alfa by sort order. Deleting it must also sign the device off, which the
            // final Logoff returning false shows.
            Act(page, 0, "Sil");

            Until(() => page.Profiles.Length == 1 && !page.IsLoading);
            Assert.Equal("Beta", SettingHelper.GetUserProfiles().Single().ProfileName);
            Assert.Equal("Beta", ((IEnumerable<UserModel>)Descendants(page).OfType<ListView>().Single().ItemsSource).Single().ProfileName);
            Assert.False(UserHelper.Logoff(alfa).Result);
        }

        [Fact]
        public void DeleteFromTheDetailPageRemovesAndClosesIt()
        {
            Store("Alfa");
            Store("Beta");
            var list = Launch<ProfilePage>();
            // Row 1 is Beta, so Alfa is what remains.
            Act(list, 1, "Düzenle");
            var page = Until(() => Top as ProfileDetailPage);

            Click(page, "Sil");

            Until(() => Top == list);
            Assert.Equal("Alfa", SettingHelper.GetUserProfiles().Single().ProfileName);
        }

        [Fact]
        public void AboutShowsThisYearAndOpensTheVendorSite()
        {
            Launch<ProfilePage>();
            TapToolbar(Top, "?");
            var page = Until(() => Top as AboutPage);

            // The label carries the current year, so the expected text is built from today's date.
            Assert.Contains(Descendants(page).OfType<Label>(), l => l.Text == "Valrabex Yazılım © " + DateTime.Today.Year);
            Click(page, "Daha fazla bilgi");
            UntilSaw("opened: http://www.vendor.example/");
        }

        [Fact]
        public void AnOldStoredAccountIsReadAsDashAndStoredAgain()
        {
            // An account in the old shape: the user name is the account's Username, and there is
            // no ProfileName property.
            var old = new Account("ayse");
            old.Properties["Password"] = "1234";
            old.Properties["ServiceUrl"] = Unreachable;
            AccountStore.Create(Android.App.Application.Context, "").SaveAsync(old, "Valrabex Mobil");

            Launch<Page>();

            // The migrated account is the one whose Username is no longer the user name; only one
            // account is left, so the old one was removed.
            var stored = Until(() => AccountStore.Create(Android.App.Application.Context, "").FindAccountsForService("Valrabex Mobil").SingleOrDefault(a => a.Username != "ayse"));
            Assert.Equal("-", stored.Properties["ProfileName"]);
            Assert.Equal("ayse", stored.Properties["UserName"]);
            Assert.Equal("1234", stored.Properties["Password"]);
            Assert.Single(AccountStore.Create(Android.App.Application.Context, "").FindAccountsForService("Valrabex Mobil"));
        }
    }
}
