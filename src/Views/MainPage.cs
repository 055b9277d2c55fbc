/*
 * Hosts a web view for a signed-in user and connects it to native features. When a navigation URL
 * contains "callnative", the navigation is cancelled and NativeAction parses its query string into
 * a command named by the "m" parameter. Commands show alerts or toasts, toggle the loading state,
 * log in again, dial a number or exit the app. Other URLs outside the user's service address,
 * apart from file and javascript URLs, are cancelled and opened by the system. IsLoading is set by
 * each navigation the page starts and cleared when a non-file page finishes or a command says so;
 * CurrentUrl keeps that address for OpenLastUrl.
 */
using Valrabex.Mobil.Controls;
using Valrabex.Mobil.Helpers;
using Valrabex.Mobil.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valrabex.Mobil.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        private bool _isLoading;
        /// <summary>
        /// The change notification is raised only when the value really changes. The page is its
        /// own BindingContext, so bindings in the layout read this property.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            private set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                }
            }
        }
        public UserModel ActiveUser { get; private set; }
        private string CurrentUrl { get; set; }

        public MainPage(UserModel user)
        {
            // The page starts in the loading state and stays there until a non-file page loads or
            // a command clears it.
            IsLoading = true;
            ActiveUser = user;
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            if (Device.RuntimePlatform == Device.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                Padding = new Thickness(0, 20, 0, 0);
            }
            BindingContext = this;
            web.Navigating += Web_Navigating;
            web.Navigated += Web_Navigated;
        }

        /// <summary>
        /// The profile list is reloaded only after the badge update has finished, and only when the
        /// app's root page is a ProfilePage.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            if (ActiveUser.ReceiveNotification)
            {
                await UserHelper.UpdateUserBadge(ActiveUser);
                if (App.Current.MainPage is ProfilePage)
                {
                    (App.Current.MainPage as ProfilePage).ReloadProfiles();
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Back is passed to the web content's DeviceBackPressed function. Returning true stops
            // the platform from popping the page, so the web app handles back itself.
            web.Eval("DeviceBackPressed();");
            return true;
        }

        private async void Web_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // For example, a URL ending in callnative?m=Toast&message=Hi passes
            // "m=Toast&message=Hi" to NativeAction. Any exception from parsing or from the command
            // is caught here and dropped.
            if (e.Url.Contains("callnative"))
            {
                e.Cancel = true;
                try
                {
                    await NativeAction(e.Url.Split('?')[1]);
                }
                catch (Exception)
                {
                }
            }
            else if (!e.Url.StartsWith(ActiveUser.ServiceUrl, StringComparison.InvariantCultureIgnoreCase)
                && !e.Url.StartsWith("file://")
                && !e.Url.StartsWith("javascript:"))
            {
                // The prefix check against ServiceUrl ignores case. Links that fail it are kept
                // out of the web view and opened by the system.
                e.Cancel = true;
                Device.OpenUri(new Uri(e.Url));
            }
        }

        private void Web_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.Result != WebNavigationResult.Success)
            {
                DisplayAlert("Bağlantı", "Sunucuya bağlanılamadı!", "Kapat");
            }
            // Loads of file URLs leave IsLoading and CurrentUrl unchanged. This holds even after a
            // failed load, which only shows the alert above.
            if (!e.Url.StartsWith("file://"))
            {
                IsLoading = false;
                CurrentUrl = e.Url;
            }
        }

        private async Task NativeAction(string actionParam)
        {
            // Each pair is split on '=' and both sides are unescaped. A pair without '=', a
            // repeated key or a missing "m" throws, and the exception ends in Web_Navigating's
            // catch.
            var dictParams = actionParam.Split('&')
                            .ToDictionary(p => Uri.UnescapeDataString(p.Split('=')[0]), p => Uri.UnescapeDataString(p.Split('=')[1]));
            switch (dictParams["m"])
            {
                case "Logoff":
                case "ShowLogin":
                    IsLoading = true;
                    // Pops this page off the main page's navigation stack.
                    App.Current.MainPage.Navigation.PopAsync();
                    break;
                case "ReLogin":
                    IsLoading = true;
                    // On success Item1 holds the refreshed user, which replaces ActiveUser before
                    // the start page is reloaded. Otherwise Item1 is null and Item2 is the message
                    // shown.
                    var loginResult = await UserHelper.Login(ActiveUser);
                    if (loginResult.Item1 != null)
                    {
                        ActiveUser = loginResult.Item1;
                        OpenStartUrl();
                    }
                    else
                    {
                        DisplayAlert("Giriş", loginResult.Item2, "Kapat");
                        await Navigation.PopAsync();
                        // After the pop, a ProfileDetailPage for this user is pushed, but only if
                        // the active page is a ProfilePage.
                        if (App.Current.ActivePage is ProfilePage)
                        {
                            (App.Current.ActivePage as ProfilePage).Navigation.PushAsync(new ProfileDetailPage(ActiveUser));
                        }
                    }
                    break;
                case "ShowLoading":
                    IsLoading = true;
                    break;
                case "HideLoading":
                    IsLoading = false;
                    break;
                case "Alert":
                    IsLoading = false;
                    if (dictParams.ContainsKey("message"))
                    {
                        // A missing title becomes an empty string. Without a message nothing is
                        // shown, though loading is still cleared.
                        DisplayAlert(dictParams.ContainsKey("title") ? dictParams["title"] : "", dictParams["message"], "Kapat");
                    }
                    break;
                case "Toast":
                    IsLoading = false;
                    if (dictParams.ContainsKey("message"))
                    {
                        // Only the exact value "long" picks the long toast; any other or absent
                        // duration gives the short one.
                        if (dictParams.ContainsKey("duration") && dictParams["duration"] == "long")
                        {
                            ToastHelper.LongAlert(dictParams["message"]);
                        }
                        else
                        {
                            ToastHelper.ShortAlert(dictParams["message"]);
                        }
                    }
                    break;
                case "ClearNotifications":
                    NotificationHelper.ClearNotifications();
                    break;
                case "CallNumber":
#pragma warning disable CS0618 
                    Device.OpenUri(new Uri("tel:" + dictParams["number"]));
#pragma warning restore CS0618
                    break;
                case "CurrentUrl":
                    IsLoading = false;
                    // The web app can report its own address here, and OpenLastUrl will reopen it.
                    CurrentUrl = dictParams["url"];
                    break;
                case "Close":
                    AppHelper.Exit();
                    break;
                default:
                    break;
            }
        }

        public void OpenStartUrl()
        {
            IsLoading = true;
            // With no StartId the start URL loads directly. Otherwise a generated page submits a
            // POST form on load, sending id, the pending NotificationId and native=true to
            // StartUrl.
            if (ActiveUser.StartId == null)
            {
                web.Source = ActiveUser.StartUrl;
            }
            else
            {
                web.Source = new HtmlWebViewSource
                {
                    Html = $@"<html><body onload=""document.getElementById('frmLogin').submit();"" style=""background-color: white;"">
                        <form id=""frmLogin"" action=""{ActiveUser.StartUrl}"" method=""POST"">
                            <input type=""hidden"" name=""id"" value=""{ActiveUser.StartId}"" />
                            <input type=""hidden"" name=""notificationId"" value=""{AppHelper.NotificationId}"" />
                            <input type=""hidden"" name=""native"" value=""true"" />
                        </form></body></html>"
                };
            }
            // The pending notification is cleared once used, so later calls do not send it again.
            AppHelper.NotificationId = default(Guid?);
            AppHelper.NotificationProfileId = null;
        }

        public void OpenLastUrl()
        {
            IsLoading = true;
            web.Source = CurrentUrl;
        }

        public void ShowNotification(Guid id)
        {
            IsLoading = true;
            // The notification id is appended to ServiceUrl as the last segment after
            // /Home/Index/.
            web.Source = $"{ActiveUser.ServiceUrl}/Home/Index/{id}";
            AppHelper.NotificationId = default(Guid?);
            AppHelper.NotificationProfileId = null;
        }
    }
}
