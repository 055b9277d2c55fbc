// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init,
// FormsAppCompatActivity, WebViewRenderer and ExportRendererAttribute. It shows the app's pages on
// the stand-in device: pages appear and disappear as the device makes them, alerts are shown and
// answered with their cancel button, and each web view gets its renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object alerts = new object();

        public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
        {
            Screen.Context = activity;
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            MessagingCenter.Unsubscribe<Page, AlertArguments>(alerts, Page.AlertSignalName);
            // Every alert is answered at once with false, its cancel button, where Android shows a
            // dialog and waits for the user.
            MessagingCenter.Subscribe<Page, AlertArguments>(alerts, Page.AlertSignalName, (page, alert) =>
            {
                Phone.Say($"alert: {alert.Title}: {alert.Message}");
                alert.SetResult(false);
            });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Only a MainPage set after this call gets shown here, where Xamarin.Forms shows the
        /// current main page at once.
        /// </summary>
        protected void LoadApplication(Application application) => Screen.Load(application);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class WebViewRenderer : IRegisterable, IWebViewDelegate
    {
        internal static readonly ConditionalWeakTable<WebView, WebViewRenderer> Renderers = new ConditionalWeakTable<WebView, WebViewRenderer>();

        public WebViewRenderer(global::Android.Content.Context context) { Context = context; }

        protected global::Android.Content.Context Context { get; }
        public WebView Element { get; private set; }
        public global::Android.Webkit.WebView Control { get; private set; }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e) { }

        internal void SetElement(WebView element)
        {
            Element = element;
            Control = new global::Android.Webkit.WebView(Context)
            {
                Navigating = url =>
                {
                    var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                    element.SendNavigating(args);
                    return !args.Cancel;
                },
                Navigated = (url, loaded) => element.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage,
                    new UrlWebViewSource { Url = url }, url, loaded ? WebNavigationResult.Success : WebNavigationResult.Failure))
            };
            OnElementChanged(new ElementChangedEventArgs<WebView>(null, element));
            element.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == WebView.SourceProperty.PropertyName)
                    element.Source?.Load(this);
            };
            ((IWebViewController)element).EvalRequested += (s, e) => Phone.Say("eval: " + e.Script);
            element.Source?.Load(this);
        }

        public void LoadHtml(string html, string baseUrl) => Control.LoadDataWithBaseURL(baseUrl ?? "file:///android_asset/", html);

        public void LoadUrl(string url) => Control.LoadUrl(url);
    }

    // Shows the application's pages: what the platform does around a page that is shown or hidden.
    static class Screen
    {
        internal static global::Android.Content.Context Context;

        internal static void Load(Application application)
        {
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowRoot(application.MainPage);
            };
            application.SendStart();
        }

        static void ShowRoot(Page root)
        {
            if (root is NavigationPage navigation)
            {
                navigation.Pushed += (s, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    stack[stack.Count - 2].SendDisappearing();
                    Show(e.Page);
                };
                navigation.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    Show(navigation.CurrentPage);
                };
                navigation.PoppedToRoot += (s, e) =>
                {
                    foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
                        page.SendDisappearing();
                    Show(navigation.RootPage);
                };
                navigation.IsPlatformEnabled = true;
                root = navigation.CurrentPage;
            }
            Show(root);
        }

        static void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            Phone.Say("page: " + page.Title);
            foreach (var element in Descendants(page))
            {
                if (element is WebView web && !WebViewRenderer.Renderers.TryGetValue(web, out _))
                {
                    var renderer = (WebViewRenderer)Activator.CreateInstance(Registrar.Registered.GetHandlerTypeForObject(web) ?? typeof(WebViewRenderer), Context);
                    WebViewRenderer.Renderers.Add(web, renderer);
                    renderer.SetElement(web);
                }
                else if (element is ListView list)
                {
                    list.PropertyChanged -= ShowRows;
                    list.PropertyChanged += ShowRows;
                }
            }
            page.SendAppearing();
        }

        static void ShowRows(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != ListView.ItemsSourceProperty.PropertyName)
                return;
            foreach (var cell in ((ITemplatedItemsView<Cell>)sender).TemplatedItems)
                Phone.Say("  row: " + string.Join(" | ", Visible(cell)));
        }

        // The texts and images a user sees in a row.
        static IEnumerable<string> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return Enumerable.Empty<string>();
            var own = element is Label label ? new[] { label.Text } : element is Image image ? new[] { image.Source?.ToString() } : new string[0];
            return own.Concat(((IElementController)element).LogicalChildren.SelectMany(Visible));
        }

        internal static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => false;
        /// <summary>
        /// Always light here; Android reads the device's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Runs the action at once on the calling thread, where Android posts it to the main
        /// thread.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();
        public Ticker CreateTicker() => throw new NotSupportedException("The stand-in device runs no animations.");
        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public Color GetNamedColor(string name) => Color.Default;
        public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);
        /// <summary>
        /// Throws here, where Xamarin.Forms on Android hands back the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Phone.Say("opened: " + uri);
        public void QuitApplication() => Phone.Say("quit");
        /// <summary>
        /// Every view measures as zero here; Android measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Title => 24,
            NamedSize.Body or NamedSize.Subtitle => 16,
            NamedSize.Caption => 12,
            _ => 14
        };

        /// <summary>
        /// The callback runs on a thread-pool thread here, not on the main thread as on Android; it
        /// repeats while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Task.Run(async () =>
        {
            do await Task.Delay(interval); while (callback());
        });
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty here, where Xamarin.Forms' Android provider fills in the styles that Device.Styles
        /// names.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
