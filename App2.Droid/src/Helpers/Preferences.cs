/*
 * Reads and writes string settings by key in one private preferences file opened when the object
 * is created; reading a key that was never set returns null.
 */
using Android.Content;

namespace App2.Droid.Helpers
{
    /// <summary>
    /// The app's settings, kept in Android's shared preferences.
    /// </summary>
    public class Preferences
    {
        private ISharedPreferences prefs = Android.App.Application.Context.GetSharedPreferences("App2.Droid", FileCreationMode.Private);

        public string getString(string key)
        {
            return prefs.GetString(key, null);
        }

        public void setString(string key, string value)
        {
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutString(key, value);
            // Apply changes the in-memory values at once and writes them to disk in the
            // background, so a following getString already sees the new value.
            editor.Apply();
        }
    }
}
