using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Valrabex.Mobil.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates lblCopyRight; the year is read once,
            // when the page is built.
            lblCopyRight.Text = "Valrabex Yazılım © " + DateTime.Today.Year.ToString();
        }

        void btnMore_Clicked(object sender, System.EventArgs e)
        {
            Device.OpenUri(new System.Uri("http://www.vendor.example"));
        }
    }
}
