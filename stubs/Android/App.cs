// Stand-in for the Android application host: activities, intents, broadcast receivers, shared
// preferences (kept in a file), toasts (printed) and the main thread, which the launcher runs.
//   STUB_BT_ENABLE_ANSWER  "cancel" refuses the enable-Bluetooth request (default: accepted)
//   STUB_PREFS             the shared preferences file (default: app2-prefs.txt in the temp folder)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    public static class Application
    {
        public static Context Context { get; internal set; }
    }

    /// <summary>
    /// The one main thread: what is posted runs there in order until the app ends.
    /// </summary>
    public static class MainThread
    {
        private static BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public static Thread Thread { get; private set; }

        public static void Post(Action action)
        {
            if (!queue.IsAddingCompleted)
                queue.Add(action);
        }

        public static void Quit()
        {
            queue.CompleteAdding();
        }

        internal static void Run()
        {
            Thread = Thread.CurrentThread;
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unhandled exception on the main thread: " + e);
                }
            }
        }
    }

    /// <summary>
    /// The host's part of a start: creates the MainLauncher activity, resumes it, gives it focus
    /// (also when OnCreate has opened a request) and runs the main thread until the app ends.
    /// </summary>
    public static class Launcher
    {
        public static Activity Activity { get; private set; }

        public static void Run(Assembly app)
        {
            Type type = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            MainThread.Post(() =>
            {
                Activity = (Activity)Activator.CreateInstance(type);
                Application.Context = Activity;
                Activity.create();
            });
            MainThread.Run();
        }

        /// <summary>
        /// Brings the app back to the foreground.
        /// </summary>
        public static void Resume()
        {
            MainThread.Post(() => Activity.resume());
        }
    }

    public class Activity : Context
    {
        private int pendingRequests;

        public Window Window { get; } = new Window();

        internal void create()
        {
            OnCreate(null);
            resume();
        }

        internal void resume()
        {
            OnResume();
            OnWindowFocusChanged(true);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            // Always reports success and changes nothing, while Android applies the feature and
            // returns whether it is supported.
            return true;
        }

        public void FinishAffinity()
        {
            // Ends the main loop and so the whole app, while Android finishes only this activity
            // and the ones below it in its task.
            Console.WriteLine("Activity finished");
            MainThread.Quit();
        }

        /// <summary>
        /// The enable-Bluetooth request is answered from STUB_BT_ENABLE_ANSWER; the activity
        /// resumes when the request closes.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // Any other intent starts nothing and never gets a result, unlike Android, which
            // starts the matching activity.
            if (intent.Action != BluetoothAdapter.ActionRequestEnable)
                return;
            pendingRequests++;
            Console.WriteLine("Request: turn Bluetooth on?");
            MainThread.Post(() =>
            {
                pendingRequests--;
                if (Environment.GetEnvironmentVariable("STUB_BT_ENABLE_ANSWER") == "cancel")
                {
                    // A refused request ends here without resuming the activity, while Android
                    // calls OnResume after OnActivityResult.
                    OnActivityResult(requestCode, Result.Canceled, null);
                    return;
                }
                BluetoothAdapter.DefaultAdapter.Enable();
                OnActivityResult(requestCode, Result.Ok, null);
                if (pendingRequests == 0)
                    resume();
            });
        }
    }
}

namespace Android.Content
{
    public enum ActivityFlags
    {
        ReorderToFront = 0x20000,
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public class Context
    {
        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            return null;
        }

        /// <summary>
        /// Delivers intent on the main thread to every receiver registered for its action.
        /// </summary>
        internal static void broadcast(Intent intent)
        {
            Android.App.MainThread.Post(() =>
            {
                List<BroadcastReceiver> matching;
                lock (receivers)
                    matching = receivers.Where(r => r.Value.Action == intent.Action).Select(r => r.Key).ToList();
                foreach (BroadcastReceiver receiver in matching)
                    receiver.OnReceive(Android.App.Application.Context, intent);
            });
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The name and mode are ignored, so every name shares one file, while Android keeps
            // one file per name.
            return new SharedPreferences(Environment.GetEnvironmentVariable("STUB_PREFS") ?? Path.Combine(Path.GetTempPath(), "app2-prefs.txt"));
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; private set; }
    }

    public class Intent
    {
        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; private set; }

        /// <summary>
        /// The flags are dropped, while Android stores them on the intent.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags)
        {
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            object value;
            return extras.TryGetValue(name, out value) ? (int)value : defaultValue;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            object value;
            return extras.TryGetValue(name, out value) ? (Java.Lang.Object)value : null;
        }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    /// <summary>
    /// Shared preferences kept in a file, one key=value a line.
    /// </summary>
    class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private readonly string path;
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public SharedPreferences(string path)
        {
            this.path = path;
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path).Where(l => l.Contains('=')))
                    values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        }

        public string GetString(string key, string defValue)
        {
            string value;
            return values.TryGetValue(key, out value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit()
        {
            // Returns this same object, so PutString values show through GetString before Apply,
            // unlike Android, where edits stay hidden until they are applied.
            return this;
        }

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            values[key] = value;
            return this;
        }

        public void Apply()
        {
            // Writes the file before returning, while Android's Apply writes in the background.
            File.WriteAllLines(path, values.Select(v => v.Key + "=" + v.Value));
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Landscape = 0,
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density { get; } = 2.625f;
        public float ScaledDensity { get; } = 2.625f;
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum ThreadPriority
    {
        Default = 0,
        MoreFavorable = -1,
    }

    public static class Process
    {
        public static int MyPid()
        {
            return Environment.ProcessId;
        }

        public static void KillProcess(int pid)
        {
            // The pid is ignored and only the main loop ends, while Android kills the process with
            // that id.
            Console.WriteLine("Process ended");
            Android.App.MainThread.Quit();
        }

        public static void SetThreadPriority(ThreadPriority priority)
        {
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            Console.WriteLine("Toast: " + text);
        }
    }
}
