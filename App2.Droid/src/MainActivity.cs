/*
 * Starts the app in landscape and makes Bluetooth a condition for running. OnCreate sets up Forms,
 * loads a single App and closes if the device has no adapter. If the adapter is off, it asks the
 * user to enable it and defers initApplication to OnActivityResult; otherwise initApplication runs
 * at once. OnResume repeats the check, and _BTEnableRequested keeps a second dialog from opening
 * while one is pending. A cancelled request ends the process.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using System.Net;
using FFImageLoading.Forms.Droid;
using FFImageLoading.Config;


namespace App2.Droid
{
    /// <summary>
    /// NoHistory drops the activity from the back stack. Screen size and orientation changes are
    /// handled without recreating the activity.
    /// </summary>
    [Activity(Label = "QUARIREX | MediaBox", Icon = "@drawable/AppIcon", Theme = "@style/MainTheme", MainLauncher = true, NoHistory = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Landscape)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        private const int REQUEST_ENABLE_BT = 1;

        private ISharedPreferences preferences;

        /// <summary>
        /// Static, so an activity recreated in the same process loads the same App instance again.
        /// </summary>
        private static App app1;
        /// <summary>
        /// Lets the static checkBTAdapterState reach the current activity; it is set at the start
        /// of OnCreate.
        /// </summary>
        public static MainActivity _mA;
        /// <summary>
        /// An enable-Bluetooth request is open; a resume meanwhile does not ask again.
        /// </summary>
        private static bool _BTEnableRequested;

        private Android.Views.View decorView;
        private int newUiOptions;

        protected override void OnCreate(Bundle bundle)
        {
            _mA = this;

            // Window features must be requested before content is added, which LoadApplication
            // does.
            RequestWindowFeature(WindowFeatures.ActionBarOverlay);
                  
            System.Net.ServicePointManager.DnsRefreshTimeout = 0;
            // Example: a scaled density of 2.625 gives 1, and 3.5 gives 0.75.
            App.density = 2.625f / Resources.DisplayMetrics.ScaledDensity;

            // Set before base.OnCreate, where the base activity reads them.
            TabLayoutResource = App2.Droid.Resource.Layout.Tabbar;
            ToolbarResource = App2.Droid.Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            CachedImageRenderer.Init();
            var config = new Configuration
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false
            };
            Xamarin.Forms.Forms.Init(this, bundle);
            if (app1 == null)
                app1 = new App();
            
            LoadApplication(app1);
            BluetoothAdapter BT_adapt = BluetoothAdapter.DefaultAdapter;

            if (BT_adapt == null)
            {
                // Without an adapter, every activity of this task is closed and nothing else is
                // set up.
                FinishAffinity();
                return;
            }

            if (!BT_adapt.IsEnabled)
            {
                Intent enableBTIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                enableBTIntent.AddFlags(ActivityFlags.ReorderToFront);
                try
                {
                    StartActivityForResult(enableBTIntent, REQUEST_ENABLE_BT);
                    // Set only if the request started without throwing.
                    _BTEnableRequested = true;
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.Write(e.Message);
                }
            }
            else
                app1.initApplication();

        }

        /// <summary>
        /// Needs OnCreate to have run, since it uses _mA and app1. It also triggers a prompt link
        /// check and shows the disconnected screen while the user is asked.
        /// </summary>
        public static void checkBTAdapterState()
        {
             BluetoothAdapter BT_adapt = BluetoothAdapter.DefaultAdapter;
                 
             if(BT_adapt == null)
             {
                _mA.FinishAffinity();
                return;
             }


            // OnResume follows OnCreate, so the flag stops a second dialog right after the first.
            if (!BT_adapt.IsEnabled && !_BTEnableRequested)
            {
                Intent enableBTIntent = new Intent(BluetoothAdapter.ActionRequestEnable);
                enableBTIntent.AddFlags(ActivityFlags.ReorderToFront);
                MMUInterface.connectivityTimer = 1;
                // The result is handled in OnActivityResult.
                _mA.StartActivityForResult(enableBTIntent, REQUEST_ENABLE_BT);
                _BTEnableRequested = true;
                app1.ShowDisconnectedScreen = true;         
            }

        }
                

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == REQUEST_ENABLE_BT)      
            {      
                // Cleared for every result, so a later resume can ask again.
                _BTEnableRequested = false;
                if (resultCode == Result.Ok)
                {

                    //Successfull  
                    app1.initApplication();
                    // Reached only when the user enabled Bluetooth.
                    app1._TabPageHolder.switchToSettingsPageAfterDisconnect(true);
                }
                else
                {
                    //if Adapter not starting (userdialog negativ answer)
                    if (resultCode == Result.Canceled)
                    {
                        // Ending the process also discards the static App; result codes other than
                        // Ok and Canceled change nothing.
                        FinishAffinity();
                        Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                    }
                }
            }

            
        }


        /// <summary>
        /// Runs on every focus change and ORs the immersive flags into the current ones, so they
        /// are restored after the system clears them.
        /// </summary>
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            decorView = Window.DecorView;

            newUiOptions = (int)decorView.SystemUiVisibility;

            newUiOptions |= (int)SystemUiFlags.HideNavigation;
            newUiOptions |= (int)SystemUiFlags.ImmersiveSticky;
            newUiOptions |= (int)SystemUiFlags.LayoutHideNavigation;
            newUiOptions |= (int)SystemUiFlags.LayoutStable;
            newUiOptions |= (int)SystemUiFlags.LayoutFullscreen;

            decorView.SystemUiVisibility = (StatusBarVisibility)newUiOptions;

            // LayoutNoLimits lets the window extend past the screen decorations.
            Window.SetFlags(WindowManagerFlags.LayoutNoLimits, WindowManagerFlags.LayoutNoLimits);


        }
             
        protected override void OnResume()
        {
            base.OnResume();
            checkBTAdapterState();
        }
        
        int ConvertPixelsToDp(float pixelValue)
        {
            // Truncates toward zero. Example: 301 pixels at density 2 gives 150.
            return (int)(pixelValue / Resources.DisplayMetrics.Density);
        }





    }
}
