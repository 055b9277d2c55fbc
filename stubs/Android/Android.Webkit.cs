// Stand-in for Android's system web view (Android.Webkit), with Java.Lang.Object and
// Java.Interop.ExportAttribute as far as a JavaScript interface needs them. It loads pages over
// HTTP, keeping cookies as a browser does, and posts the form that a page submits on load.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using Android;
using Android.Content;

namespace Android.Webkit
{
    public class WebView
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        readonly Dictionary<string, Java.Lang.Object> interfaces = new Dictionary<string, Java.Lang.Object>();

        // Set by the renderer: asked before each load (false cancels it), told after it.
        internal Func<string, bool> Navigating;
        internal Action<string, bool> Navigated;

        public WebView(Context context) { }

        public string Url { get; private set; }
        public string Html { get; private set; }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => interfaces[interfaceName] = obj;

        public void LoadUrl(string url) => Go(url, null, null);

        public void LoadDataWithBaseURL(string baseUrl, string data) => Go(baseUrl, null, data);

        // What the page does: a tap on one of its links, and a call of a JavaScript interface.
        public void Click(string href) => Go(new Uri(new Uri(Url), href).ToString(), null, null);

        public void CallInterface(string interfaceName, string method, params object[] args)
        {
            var target = interfaces[interfaceName];
            target.GetType().GetMethods().Single(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == method).Invoke(target, args);
        }

        async void Go(string url, HttpContent form, string html)
        {
            if (!Navigating(url))
                return;
            var loaded = true;
            try
            {
                if (html == null)
                {
                    var response = await (form == null ? http.GetAsync(url) : http.PostAsync(url, form));
                    html = await response.Content.ReadAsStringAsync();
                }
            }
            catch (HttpRequestException)
            {
                loaded = false;
            }
            Url = url;
            Html = html;
            Phone.Say((loaded ? "web view loaded: " : "web view could not load: ") + url);
            Navigated(url, loaded);
            var submit = Regex.Match(html ?? "", "onload=\"[^\"]*submit\\(\\)[^>]*>\\s*<form[^>]*action=\"([^\"]*)\"");
            if (submit.Success)
            {
                var fields = Regex.Matches(html, "<input[^>]*name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\"")
                    .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
                Go(new Uri(new Uri(url), WebUtility.HtmlDecode(submit.Groups[1].Value)).ToString(), new FormUrlEncodedContent(fields), null);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }
}

namespace Java.Lang
{
    public class Object { }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }

        public string Name { get; }
    }
}
