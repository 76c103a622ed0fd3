// Stand-in for the Android host starting the app: starts App2.Droid's launcher activity and
// runs the main thread until the app ends.
Android.App.Launcher.Run(typeof(App2.Droid.MainActivity).Assembly);
