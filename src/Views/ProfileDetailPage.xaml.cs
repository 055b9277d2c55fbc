/*
 * Edits one profile: either the one passed in, or a new one created when none is given. Every
 * button goes through Save, which checks the profile, stores its settings on a background task and
 * then signs notifications in or out according to ReceiveNotification. Save, Login and delete set
 * IsLoading, and the page can bind to it because the page is its own BindingContext. Login opens a
 * MainPage for the returned profile or shows the returned message.
 */
using Valrabex.Mobil.Helpers;
using Valrabex.Mobil.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valrabex.Mobil.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileDetailPage : ContentPage
    {
        /// <summary>
        /// The setter raises a change notification only when the value actually differs.
        /// </summary>
        private bool _isLoading;

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            private set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
        }

        private UserModel _profileInfo;

        public UserModel ProfileInfo
        {
            get
            {
                return _profileInfo;
            }
            private set
            {
                if (_profileInfo != value)
                {
                    _profileInfo = value;
                    OnPropertyChanged("ProfileInfo");
                }
            }
        }

        public ProfileDetailPage(UserModel profile = null)
        {
            InitializeComponent();
            // Assigned before the null check below, so that check sees the constructor argument.
            ProfileInfo = profile;

            BindingContext = this;
            // A null argument means a new profile: it gets a fresh GUID id, notifications on by
            // default and no delete button until its first save.
            if (ProfileInfo == null)
            {
                btnDelete.IsVisible = false;
                ProfileInfo = new UserModel();
                ProfileInfo.ProfileId = Guid.NewGuid().ToString();
                ProfileInfo.ReceiveNotification = true;
            }
            else
            {
                // An existing profile gets its name as the title and the connect toolbar item
                // right away.
                Title = ProfileInfo.ProfileName;
                AddLoginButton();
            }
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            if (await Save())
            {
                ToastHelper.ShortAlert("Kaydedildi");
            }
        }

        async void Login_Clicked(object sender, EventArgs e)
        {
            // Passing true stops Save from calling UserHelper.Login itself, since Login below
            // makes that call and uses its result.
            if (await Save(true))
            {
                Login();
            }
        }

        async void Delete_Clicked(object sender, EventArgs e)
        {
            IsLoading = true;
            // Notifications are turned off before the stored settings are deleted and the page is
            // closed.
            UserHelper.Logoff(ProfileInfo);
            await Task.Run(async () => await SettingHelper.DeleteUserSettings(ProfileInfo.ProfileId));
            await Navigation.PopAsync();
        }

        private async Task<bool> Save(bool login = false)
        {
            // An invalid profile returns false before IsLoading is set, so no reset is needed.
            if (!ProfileInfo.IsValid())
            {
                await DisplayAlert("Hata", "Profil bilgilerini eksiksiz girmelisiniz.", "Kapat");
                return false;
            }

            IsLoading = true;

            try
            {
                await Task.Run(async () => await SettingHelper.SaveUserSettings(ProfileInfo));

                if (ProfileInfo.ReceiveNotification)
                {
                    if (!login)
                        UserHelper.Login(ProfileInfo);
                }
                else
                {
                    UserHelper.Logoff(ProfileInfo);
                    // Turning notifications off also clears the badge count.
                    ProfileInfo.Badge = 0;
                }

                Title = ProfileInfo.ProfileName;

                // The delete button is hidden only for a new profile that has not been saved yet.
                // This block therefore runs once and does not add a second connect item.
                if (!btnDelete.IsVisible)
                {
                    AddLoginButton();
                    btnDelete.IsVisible = true;
                }

                return true;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", ex.Message, "Kapat");
                return false;
            }
            finally
            {
                // Runs on both success and exception, so the loading state is always cleared.
                IsLoading = false;
            }
        }

        private async Task Login()
        {
            IsLoading = true;

            // The result pairs a profile with a message; a null profile means the message is
            // shown.
            var result = await UserHelper.Login(ProfileInfo);
            var profile = result.Item1;
            var message = result.Item2;

            if (profile != null)
            {
                var page = new MainPage(profile);
                page.OpenStartUrl();
                await Navigation.PushAsync(page);
            }
            else
            {
                await DisplayAlert("Giriş", message, "Kapat");
            }

            IsLoading = false;
        }

        private void AddLoginButton()
        {
            var toolbarItem = new ToolbarItem();
            toolbarItem.Text = "Bağlan";
            toolbarItem.Clicked += Login_Clicked;
            ToolbarItems.Add(toolbarItem);
        }
    }
}
