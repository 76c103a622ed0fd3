using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;

using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using Xamarin.Forms.Platform.Android.AppCompat;

using App2.Droid;


[assembly: ExportRenderer(typeof(App2.CustomPage), typeof(CustomPageRenderer))]
namespace App2.Droid
{
    /// <summary>
    /// The public constructor lets the renderer system create this type for a CustomPage.
    /// </summary>
    public class CustomPageRenderer : Xamarin.Forms.Platform.Android.PageRenderer
    {
        public CustomPageRenderer()
        {
        }
    }
}
