/*
 * Lists saved profiles sorted by name and logs into a tapped one, opening the main page on success
 * or that profile's detail page with the error message on failure. The profile array is cached
 * lazily and cleared when the page disappears or a profile is deleted, so the next read reloads
 * it. With no pending notification and exactly one profile, the constructor logs in at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Valrabex.Mobil.Helpers;
using Valrabex.Mobil.ViewModels;

using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valrabex.Mobil.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        private bool _isLoading;
        private UserModel[] _profiles;

        public bool IsLoading
        {
            get => this._isLoading;
            // Raises a change notice only when the value actually changes, so bindings are not
            // refreshed needlessly.
            private set
            {
                if (this._isLoading != value)
                {
                    this._isLoading = value;
                    this.OnPropertyChanged(nameof(IsLoading));
                }
            }
        }

        public UserModel[] Profiles
        {
            // Null means stale: reading it fetches profiles from settings, sorts them by
            // ProfileName and keeps that array until it is set to null again.
            get => this._profiles ?? (this._profiles = SettingHelper.GetUserProfiles().OrderBy(p => p.ProfileName).ToArray());
            set => this._profiles = value;
        }

        public ProfilePage()
        {
            InitializeComponent();

            this.BindingContext = this;

            if (!AppHelper.NotificationId.HasValue)
            {
                if (this.Profiles.Length == 1)
                {
                    Login(this.Profiles.First());
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            listProfiles.ItemsSource = this.Profiles;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Dropping the cache makes OnAppearing reload the list, so edits made on pushed pages
            // show when the user returns.
            this.Profiles = null;
        }

        private void Add_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new ProfileDetailPage());
        }

        private async void About_Clicked(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new AboutPage());
        }

        private void listProfiles_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            Login(e.Item as UserModel);
        }

        public void OnEdit(object sender, EventArgs e)
        {
            UserModel profile = ((MenuItem)sender).CommandParameter as UserModel;

            this.Navigation.PushAsync(new ProfileDetailPage(profile));
        }

        public async void OnDelete(object sender, EventArgs e)
        {
            this.IsLoading = true;

            UserModel profile = ((MenuItem)sender).CommandParameter as UserModel;

            // Logs the profile off before its settings are deleted on a background task, then
            // rebuilds the list.
            UserHelper.Logoff(profile);

            await Task.Run(async () =>
            {
                await SettingHelper.DeleteUserSettings(profile.ProfileId);
            });

            this.ReloadProfiles();
            this.IsLoading = false;
        }

        public void ReloadProfiles()
        {
            this.Profiles = null;
            // Assigning null first forces the Profiles getter to read settings again.
            this.listProfiles.ItemsSource = this.Profiles;
        }

        internal async void Login(UserModel profile)
        {
            this.IsLoading = true;

            (UserModel Profile, string Message) = await UserHelper.Login(profile);

            if (Profile != null)
            {
                MainPage page = new MainPage(Profile);

                page.OpenStartUrl();
                await this.Navigation.PushAsync(page);
            }
            else
            {
                ProfileDetailPage detail = new ProfileDetailPage(profile);

                await this.Navigation.PushAsync(detail, false);
                // On failure the detail page for the same profile opens without animation and
                // shows the returned Message.
                await detail.DisplayAlert("Giriş", Message, "Kapat");
            }

            this.IsLoading = false;
        }

    }
}
