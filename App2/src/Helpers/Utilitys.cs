/*
 * Platform helpers that measure a Label's text width and return a version name.
 */
using Xamarin.Forms;

namespace App2.Helpers
{
	public interface Utilitys
    {
		double calculateLabelTextWidth (Label fromLabel);
        string getVersionName();
    }
}
