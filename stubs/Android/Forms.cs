// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init
// installs Device.PlatformServices on the one main thread, registers the exported renderers,
// effects and dependencies, and the platform shows the page tree: it creates the renderers of
// the pages on screen, prints which page that is, and answers DisplayAlert from standard input
// (none: the cancel button). Renderers keep the element and the views inflated from the app's
// layouts; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Views;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Android.Content.Context Context { get; private set; }

        public static void Init(Android.Content.Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new AndroidPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            // Only ExportRenderer attributes are scanned, so cell and image source handlers that
            // an app exports are not registered, unlike Xamarin's Forms.Init on Android.
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Returns an empty dictionary, so the Device.Styles keys stay undefined, while
            // Xamarin's Android provider fills them with the platform's text styles.
            return new ResourceDictionary();
        }
    }

    class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HashSet<Timer> timers = new HashSet<Timer>();

        public bool IsInvokeRequired { get { return Thread.CurrentThread != MainThread.Thread; } }
        /// <summary>
        /// Always Light, while Xamarin on Android reads the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }
        public string RuntimePlatform { get { return Device.Android; } }

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.Post(action);
        }

        public Ticker CreateTicker()
        {
            // Any animation or other ticker-driven update throws here, while Xamarin on Android
            // runs them on a frame ticker.
            throw new NotSupportedException("no animations on this host");
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            return size == NamedSize.Micro ? 10 : size == NamedSize.Small ? 14 : size == NamedSize.Large ? 22 : 17;
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Every native size is 0 by 0, while Xamarin measures the native Android view.
            return new SizeRequest(new Size(0, 0));
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return new HttpClient().GetStreamAsync(uri, cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new AppStorage();
        }

        /// <summary>
        /// Opens nothing, while Xamarin on Android starts an activity to view the uri.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
        }

        public void QuitApplication()
        {
            MainThread.Quit();
        }

        /// <summary>
        /// Runs callback on the main thread every interval until it returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            int busy = 0;
            timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref busy, 1) == 1)
                    return;
                MainThread.Post(() =>
                {
                    if (!callback())
                    {
                        lock (timers)
                            timers.Remove(timer);
                        timer.Dispose();
                        return;
                    }
                    busy = 0;
                });
            });
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, interval);
        }

        /// <summary>
        /// The app's own storage, a folder in the temp folder.
        /// </summary>
        class AppStorage : IIsolatedStorageFile
        {
            private static readonly string root = Path.Combine(Path.GetTempPath(), "app2-storage");

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Path.Combine(root, path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path)
            {
                return Task.FromResult(Directory.Exists(Path.Combine(root, path)));
            }

            public Task<bool> GetFileExistsAsync(string path)
            {
                return Task.FromResult(File.Exists(Path.Combine(root, path)));
            }

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            {
                return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Path.Combine(root, path))));
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            {
                return OpenFileAsync(path, mode, access, FileShare.Read);
            }

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, path)));
                return Task.FromResult<Stream>(new FileStream(Path.Combine(root, path), mode, access, share));
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; private set; }
        public TElement NewElement { get; private set; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            return new global::Android.Graphics.Color(((int)(color.A * 255) << 24) | ((int)(color.R * 255) << 16) | ((int)(color.G * 255) << 8) | (int)(color.B * 255));
        }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class PlatformEffect : PlatformEffect<ViewGroup, global::Android.Views.View>
    {
        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }
    }

    public class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public TElement Element { get; private set; }

        public virtual void SetElement(VisualElement element)
        {
            TElement oldElement = Element;
            Element = (TElement)element;
            element.IsPlatformEnabled = true;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
            OnLayout(true, 0, 0, Width, Height);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
    }

    public class ViewRenderer : ViewRenderer<View, global::Android.Views.View>
    {
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
    }

    public class ScrollViewRenderer : ViewGroup, IVisualElementRenderer
    {
        public VisualElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            VisualElement oldElement = Element;
            Element = element;
            OnElementChanged(new VisualElementChangedEventArgs(oldElement, element));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
        }
    }

    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        public void LoadApplication(Application application)
        {
            Screen.attach(application);
        }
    }

    /// <summary>
    /// What the user would see: the page on screen, its renderers and its alerts.
    /// </summary>
    static class Screen
    {
        private static Application app;
        private static Page shown;
        private static readonly HashSet<Element> rendered = new HashSet<Element>();

        internal static void attach(Application application)
        {
            app = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(app, Page.AlertSignalName, (page, args) => alert(args));
            app.PropertyChanged += (s, e) => update();
            app.ModalPushed += (s, e) => update();
            app.ModalPopped += (s, e) => update();
            update();
        }

        private static void alert(AlertArguments args)
        {
            Console.WriteLine("Alert: " + args.Title + " " + args.Message + " [" + args.Accept + " / " + args.Cancel + "]");
            Task.Run(() =>
            {
                string line = Console.In.ReadLine();
                bool accepted = line != null && args.Accept != null && line.Trim().Equals(args.Accept, StringComparison.OrdinalIgnoreCase);
                Console.WriteLine("Alert answered: " + (accepted ? args.Accept : args.Cancel));
                args.SetResult(accepted);
            });
        }

        private static void update()
        {
            Page top = app.MainPage;
            if (top == null)
                return;
            if (top.Navigation.ModalStack.Count > 0)
                top = top.Navigation.ModalStack.Last();
            while (true)
            {
                render(top);
                if (top is NavigationPage)
                    top = ((NavigationPage)top).CurrentPage;
                else if (top is TabbedPage)
                    top = ((TabbedPage)top).CurrentPage;
                else
                    break;
            }
            if (top != shown)
            {
                shown = top;
                Console.WriteLine("Screen: " + top.GetType().Name);
            }
        }

        private static void render(Page page)
        {
            if (!rendered.Add(page))
                return;
            page.IsPlatformEnabled = true;
            if (page is NavigationPage)
            {
                ((NavigationPage)page).Pushed += (s, e) => update();
                ((NavigationPage)page).Popped += (s, e) => update();
                ((NavigationPage)page).PoppedToRoot += (s, e) => update();
            }
            if (page is TabbedPage)
                ((TabbedPage)page).CurrentPageChanged += (s, e) => update();
            Type type = Registrar.Registered.GetHandlerTypeForObject(page);
            if (type != null && type.GetConstructor(Type.EmptyTypes) != null)
                ((IVisualElementRenderer)Activator.CreateInstance(type)).SetElement(page);
        }

        /// <summary>
        /// Builds the root view of one of the app's layouts (Resources/layout beside the app),
        /// with its id from the app's Resource class.
        /// </summary>
        internal static global::Android.Views.View inflate(int layoutId)
        {
            Type resource = Launcher.Activity.GetType().Assembly.GetTypes().First(t => t.Name == "Resource");
            string name = resource.GetNestedType("Layout").GetFields().First(f => (int)f.GetValue(null) == layoutId).Name;
            XElement root = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml")).Root;
            global::Android.Views.View view = root.Name.LocalName.EndsWith("TabLayout") ? new TabLayout()
                : root.Name.LocalName.EndsWith("Toolbar") ? new global::Android.Support.V7.Widget.Toolbar() : new ViewGroup();
            string id = (string)root.Attribute(XName.Get("id", "http://schemas.android.com/apk/res/android"));
            if (id != null)
                view.Id = (int)resource.GetNestedType("Id").GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            return view;
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public override void SetElement(VisualElement element)
        {
            AddView(Screen.inflate(FormsAppCompatActivity.ToolbarResource));
            base.SetElement(element);
        }
    }

    /// <summary>
    /// Holds the view pager and the inflated tab layout with one tab view a page; a touch on a
    /// tab view that no handler takes selects that page.
    /// </summary>
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>, TabLayout.IOnTabSelectedListener, global::Android.Views.View.IOnTouchListener
    {
        private global::Android.Support.V4.View.ViewPager _viewPager = new global::Android.Support.V4.View.ViewPager();

        public override void SetElement(VisualElement element)
        {
            TabLayout tabLayout = (TabLayout)Screen.inflate(FormsAppCompatActivity.TabLayoutResource);
            ViewGroup strip = new ViewGroup();
            TabbedPage tabbedPage = (TabbedPage)element;
            for (int i = 0; i < tabbedPage.Children.Count; i++)
                strip.AddView(new TabLayout.TabView { Tab = new TabLayout.Tab { Position = i }, Listener = this });
            tabLayout.AddView(strip);
            AddView(_viewPager);
            AddView(tabLayout);
            base.SetElement(element);
        }

        public void OnTabSelected(TabLayout.Tab tab)
        {
            Element.CurrentPage = Element.Children[tab.Position];
        }

        public void OnTabUnselected(TabLayout.Tab tab)
        {
        }

        public void OnTabReselected(TabLayout.Tab tab)
        {
        }

        public bool OnTouch(global::Android.Views.View v, MotionEvent e)
        {
            return false;
        }
    }
}
