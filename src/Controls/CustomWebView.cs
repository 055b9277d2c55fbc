/*
 * Lets page script in the Android web view call native code. The renderer registers a Java object
 * under the script name jsBridge. Each invokeAction call from the page goes to the CustomWebView
 * element, which parses a query-string style payload and dispatches on its m entry. Handled
 * actions show toasts, clear notifications, open a tel: URI and finish the main activity.
 */
using System;
using System.Linq;
using Valrabex.Mobil.Helpers;
using Valrabex.Mobil.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Valrabex.Mobil.Controls.CustomWebView), typeof(Valrabex.Mobil.Controls.CustomWebViewRenderer))]

namespace Valrabex.Mobil.Controls
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Android.Content.Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            // Runs on every element change, after the base renderer has created the native
            // Control. The bridge keeps the renderer, not the element, so it reads whichever
            // Element is current when script calls in.
            Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
        }

        /// <summary>
        /// Derives from Java.Lang.Object so the Android WebView can hold it as a Java peer and
        /// expose its exported method to script.
        /// </summary>
        class JSBridge : Java.Lang.Object
        {
            readonly CustomWebViewRenderer renderer;

            public JSBridge(CustomWebViewRenderer renderer) => this.renderer = renderer;

            /// <summary>
            /// Export fixes the Java-side method name that script calls, and JavascriptInterface
            /// makes the method callable from page script.
            /// </summary>
            [Android.Webkit.JavascriptInterface, Java.Interop.Export("invokeAction")]
            public void InvokeAction(string data) => (renderer.Element as CustomWebView).InvokeAction(data);
        }
    }

    public class CustomWebView : WebView
    {
        public void InvokeAction(string data)
        {
            try
            {
                // For example, "m=Toast&message=Hi%20there&duration=long" becomes {m: Toast,
                // message: "Hi there", duration: long}. Each pair is split on '=' and only parts 0
                // and 1 are kept. A pair with no '=', a repeated key or a missing m throws into
                // the catch below, so no action runs.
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
                            // Any duration other than exactly "long", including none, gives a
                            // short toast.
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
                        // A payload without a number key throws here and ends in the catch below.
                        Device.OpenUri(new Uri("tel:" + param["number"]));
                        break;
                    case "Close":
                        AppHelper.Exit();
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
