/*
 * Renders ScrollView so that its first child shows no scroll bars and has a touch listener that
 * reports each touch as handled. This setup is not done when the renderer is created. It runs on
 * every property change of the element, so it only takes effect once a property changes while a
 * child exists.
 */
using System;
using Xamarin.Forms;
using Android.Views;
using Android.Graphics;
using System.ComponentModel;
using Android.Support.V4.Widget;

using Xamarin.Forms.Platform.Android;
using Android.Widget;

[assembly: ExportRenderer(typeof(Xamarin.Forms.ScrollView), typeof(App2.Droid.CustomScrollViewRenderer))]
namespace App2.Droid
{
    /// <summary>
    /// Returning true marks each event as consumed, so the view's own touch handling does not get
    /// it.
    /// </summary>
    public class MySlowScrollTouchListener : Java.Lang.Object, Android.Views.View.IOnTouchListener
    {
        public bool OnTouch(Android.Views.View v, MotionEvent e)
        {
            return true;
        }
    }

    public class CustomScrollViewRenderer : ScrollViewRenderer
    {

        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            // A replaced element loses its handler and the new element gets it.
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
            }

            // With no element left there is nothing to watch.
            if (this.Element == null)
            {
                return;
            }

            e.NewElement.PropertyChanged += OnElementPropertyChanged;

        }

        /// <summary>
        /// Each call reapplies the settings and attaches a fresh listener. With no child nothing
        /// happens, and exceptions are ignored.
        /// </summary>
        protected void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if(ChildCount > 0)
                {
                    GetChildAt(0).HorizontalScrollBarEnabled = false;
                    GetChildAt(0).VerticalScrollBarEnabled = false;
                    GetChildAt(0).SetOnTouchListener(new MySlowScrollTouchListener());
                }
            }
            catch (System.Exception)
            {
            }
        }


    }
}
