/*
 * Starts one instance of the app for the whole "app" test collection. The constructor brings up
 * the media box and the cover server on free loopback ports and routes HTTP through the cover
 * server as a proxy. It points the app's Bluetooth boxes and preferences at them through
 * environment variables, launches the app on a background thread and blocks until the tab page is
 * the main page. The static helpers then let tests reach the app, run code on its main thread,
 * poll for conditions, read or change the box state under its lock, and drive a separate launcher
 * process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using App2;
using App2.Pages;
using Box;
using WebServices;
using Xamarin.Forms;
using Xunit;

namespace App2.Tests
{
    /// <summary>
    /// The app as the launcher starts it, on the box and web-services stand-ins. The first bonded
    /// box listed is one that never answers, so the start has to fall through to the live one.
    /// </summary>
    public class Running : IDisposable
    {
        public static MediaBox TheBox;
        public static int BoxPort, WebPort;
        public static CoverServer Web;
        /// <summary>
        /// Read once from web.json beside the test binaries and kept, so that a stopped cover
        /// server can be recreated with the same answers.
        /// </summary>
        public static WebData WebAnswers = JsonSerializer.Deserialize<WebData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "web.json")));
        /// <summary>
        /// A unique file per run, so runs share no saved preferences; Dispose deletes it.
        /// </summary>
        public static string Prefs = Path.Combine(Path.GetTempPath(), "app2-tests-" + Guid.NewGuid() + ".txt");

        public Running()
        {
            BoxPort = freePort();
            TheBox = new MediaBox(BoxState.load(Path.Combine(AppContext.BaseDirectory, "box.json")));
            TheBox.Start(BoxPort);
            WebPort = freePort();
            Web = new CoverServer(WebAnswers);
            Web.Start(WebPort);
            // HttpClient instances relying on the default proxy send their requests to the cover
            // server, which answers them.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + WebPort);
            // The first bonded entry points at a free port that nobody listens on, so the app's
            // first connect fails and it must fall through to the box at BoxPort.
            Environment.SetEnvironmentVariable("STUB_BT_BOXES", "00:1A:7D:00:00:02=127.0.0.1:" + freePort() + ",00:1A:7D:00:00:01=127.0.0.1:" + BoxPort);
            Environment.SetEnvironmentVariable("STUB_PREFS", Prefs);
            // A background thread, so a launcher that never returns does not keep the test process
            // alive.
            new Thread(() => Android.App.Launcher.Run(typeof(App2.Droid.MainActivity).Assembly)) { IsBackground = true }.Start();
            // The result of SpinUntil is not checked; the waitFor that follows is what fails a
            // start that never shows the tabs.
            SpinWait.SpinUntil(() => Application.Current != null, 30000);
            waitFor(() => CurrentApp.MainPage == CurrentApp.navPage, "the tabs after the start");
        }

        public void Dispose()
        {
            File.Delete(Prefs);
        }

        public static App CurrentApp { get { return (App)Application.Current; } }
        public static TabPageHolder Tabs { get { return CurrentApp._TabPageHolder; } }
        public static MMUInterface Mmu { get { return App._MMUInterface; } }

        /// <summary>
        /// Binds port 0 so the OS picks a free loopback port, then releases it so the caller can
        /// bind that port.
        /// </summary>
        public static int freePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Queues f on the main thread and blocks for up to 30 seconds; an exception from f
        /// resurfaces from Result wrapped in AggregateException. It must not be called from the
        /// main thread itself, which would wait on itself until the timeout.
        /// </summary>
        public static T main<T>(Func<T> f)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() =>
            {
                try { done.SetResult(f()); }
                catch (Exception e) { done.SetException(e); }
            });
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)), "the main thread did not answer");
            return done.Task.Result;
        }

        public static void main(Action a)
        {
            main(() => { a(); return 0; });
        }

        /// <summary>
        /// Evaluates the condition on the main thread every 50 ms; past the deadline, Assert.Fail
        /// throws with the given description.
        /// </summary>
        public static void waitFor(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!main(condition))
            {
                if (DateTime.Now > end)
                    Assert.Fail("timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public static void box(Action<BoxState> change)
        {
            // Both overloads lock TheBox.State, so a change or a read made through them never
            // overlaps another made through them.
            lock (TheBox.State)
                change(TheBox.State);
        }

        public static T box<T>(Func<BoxState, T> read)
        {
            lock (TheBox.State)
                return read(TheBox.State);
        }

        /// <summary>
        /// The user chooses the source's tab, or the box selects the source when the tab is on.
        /// </summary>
        public static void source(int code, Page tab)
        {
            // Inserts the stick and waits until the tabs report USB enabled before the tab is
            // chosen.
            box(s => s.UsbStick = true);
            waitFor(() => Tabs.isUSBEnabled, "the USB stick");
            // Choosing a tab that is not yet current is expected to make the app select the
            // source; if the tab is already current, the box selects the source instead, and the
            // wait checks both.
            if (main(() => Tabs.CurrentPage != tab))
                main(() => Tabs.CurrentPage = tab);
            else
                box(s => s.Source = code);
            waitFor(() => Tabs.CurrentPage == tab && box(s => s.Source) == code, "the " + tab.Title + " tab");
        }

        public static IEnumerable<Element> all(Element root)
        {
            // Depth-first walk that yields the root, then each logical child's subtree in order.
            yield return root;
            foreach (Element child in ((IElementController)root).LogicalChildren)
                foreach (Element e in all(child))
                    yield return e;
        }

        public static string file(ImageSource source)
        {
            // Null for any source that is not a file image.
            return (source as FileImageSource)?.File;
        }

        public static Image image(Page page, string name)
        {
            // First throws if no image on the page uses that file.
            return all(page).OfType<Image>().First(i => file(i.Source) == name);
        }

        public static void tap(View view)
        {
            main(() =>
            {
                // Fires every tap recognizer on the view, as a real tap would.
                foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    tap.SendTapped(view);
            });
        }

        public static Page top()
        {
            return Tabs.Navigation.NavigationStack.Last();
        }

        public static List<PresetItemLayout> rows(TableView table)
        {
            // Expects the first table section to hold only ViewCells whose views are preset rows;
            // any other cell makes the cast throw.
            return table.Root[0].Select(c => (PresetItemLayout)((ViewCell)c).View).ToList();
        }

        /// <summary>
        /// Runs the launcher as its own process with the given settings and gives its output.
        /// </summary>
        public static Process launch(Dictionary<string, string> settings)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "Launcher.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            // Each launched process gets its own preferences file; settings from the caller are
            // applied after it and can replace it.
            start.Environment["STUB_PREFS"] = Path.Combine(Path.GetTempPath(), "app2-tests-" + Guid.NewGuid() + ".txt");
            foreach (KeyValuePair<string, string> setting in settings)
                start.Environment[setting.Key] = setting.Value;
            return Process.Start(start);
        }

        /// <summary>
        /// Waits for the line and gives the lines printed before it.
        /// </summary>
        public static List<string> expectLine(Process process, string line, int seconds = 60)
        {
            List<string> before = new List<string>();
            // Reads on a worker so that the wait can time out. Lines before the match are
            // collected, and output that ends without the line yields false.
            Task<bool> found = Task.Run(() =>
            {
                string read;
                while ((read = process.StandardOutput.ReadLine()) != null)
                {
                    if (read.Contains(line))
                        return true;
                    before.Add(read);
                }
                return false;
            });
            Assert.True(found.Wait(TimeSpan.FromSeconds(seconds)) && found.Result, "the app did not print " + line);
            return before;
        }
    }

    /// <summary>
    /// Ties the "app" collection to one Running instance, created before its first test and
    /// disposed after its last.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<Running>
    {
    }
}
