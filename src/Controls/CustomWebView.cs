using System;
using System.Linq;
using Valrabex.Mobil.Helpers;
using Valrabex.Mobil.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Valrabex.Mobil.Controls
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Android.Content.Context context) : base(context)
        {
        }
    }

    public class CustomWebView : WebView
    {
        public void InvokeAction(string data)
        {
            try
            {
                var param = data.Split('&').ToDictionary(x => Uri.UnescapeDataString(x.Split('=')[0]), x => Uri.UnescapeDataString(x.Split('=')[1]));

                switch (param["m"]) //method
                {
                    case "ShowLogin":
                        break;
                    case "Logoff":
                        break;
                    case "ShowLoading":
                        break;
                    case "HideLoading":
                        break;
                    case "Alert":
                        break;
                    case "Toast":
                        //Show native toast from mobile webView message...
                        if (param.ContainsKey("message"))
                        {
                            if (param.TryGetValue("duration", out var duration) && duration == "long")
                                ToastHelper.LongAlert(param["message"]);
                            else
                                ToastHelper.ShortAlert(param["message"]);
                        }
                        break;
                    case "ClearNotifications":
                        NotificationHelper.ClearNotifications();
                        break;
                    case "CallNumber":
                        Device.OpenUri(new Uri("tel:" + param["number"]));
                        break;
                    case "Close":
                        AppHelper.Exit();
                        break;
                }
            }
            catch (Exception e)
            {
                var m = e.Message;
            }
        }
    }
}
