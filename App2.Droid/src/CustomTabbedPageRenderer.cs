/*
 * Renders TabPageHolder and keeps its third tab in step with the page's USB state.
 * OnElementChanged reads the base renderer's private view pager by reflection, stores the element
 * and subscribes to USBChanged. The first layout then finds the tab strip, hooks Touch on every
 * tab and colours the USB tab. Touches on that tab are swallowed while USB is disabled, so it
 * cannot be selected. OnLayout relies on newElement, which OnElementChanged has already set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using App2;
using App2.Droid;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using App2.Pages;
using System.Reflection;

[assembly: ExportRenderer(typeof(App2.Pages.TabPageHolder), typeof(CustomTabbedPageRenderer))]
namespace App2.Droid
{
    public class CustomTabbedPageRenderer : TabbedPageRenderer, Android.Support.Design.Widget.TabLayout.IOnTabSelectedListener,
                                            Android.Views.View.IOnTouchListener
    {

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
                (e.OldElement as TabPageHolder).USBChanged -= NewElement_USBChanged;
            if (e.NewElement != null)
            {
                // Looks the field up by name in the direct base type; the result depends on that
                // private field existing under that name.
                var viewPager = this.GetType().BaseType.GetField("_viewPager", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.GetProperty);
                vp = viewPager.GetValue(this) as Android.Support.V4.View.ViewPager;
                newElement = e.NewElement as TabPageHolder;
                newElement.USBChanged += NewElement_USBChanged;
            }
        }

        /// <summary>
        /// Before the first layout there is no tab view yet; OnLayout then shows the state.
        /// </summary>
        private void NewElement_USBChanged(object sender, USBStateEventArgs e)
        {
            if (usbTab != null)
                setUSBBackground(e.USBState);
        }

        /// <summary>
        /// Unsubscribes so the page's event no longer holds this renderer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && newElement != null)
                newElement.USBChanged -= NewElement_USBChanged;
            base.Dispose(disposing);
        }

        Android.Support.V4.View.ViewPager vp;
        Android.Support.Design.Widget.TabLayout tl;
        /// <summary>
        /// Set at the first layout; NewElement_USBChanged skips colouring until then.
        /// </summary>
        Android.Support.Design.Widget.TabLayout.TabView usbTab;
        TabPageHolder newElement;

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // Runs once, because tl is then cached.
            if (tl == null)
            {
                tl = FindViewById<Android.Support.Design.Widget.TabLayout>(Resource.Id.sliding_tabs);
                // The first child of the TabLayout is the strip that holds one view per tab.
                var ctl = (ViewGroup)tl.GetChildAt(0);
                
                for (int i = 0; i < ctl.ChildCount; i++)
                {
                    ctl.GetChildAt(i).Touch += CustomTabbedPageRenderer_Touch;
                }

                // Index 2 is the third tab, the one treated as the USB tab.
                usbTab = ctl.GetChildAt(2) as Android.Support.Design.Widget.TabLayout.TabView;
                setUSBBackground(newElement.isUSBEnabled);
            }
        }

        private void CustomTabbedPageRenderer_Touch(object sender, TouchEventArgs e)
        {
      
            // Handled = true consumes the touch on tab position 2 while USB is disabled; every
            // other touch is left to the tab's normal handling.
            if (((sender as Android.Support.Design.Widget.TabLayout.TabView).Tab).Position == 2 && !(newElement.isUSBEnabled))
            { e.Handled = true; return; }
            
            e.Handled = false;
        }

        private void setUSBBackground(bool state)
        {
            if (!state)                
                usbTab.SetBackgroundColor(Android.Graphics.Color.LightGray);
            else
                usbTab.SetBackgroundColor(new Android.Graphics.Color(ContextCompat.GetColor(this.Context, Resource.Color.talrenia_DK)));

            // Both layouts are requested so the changed colour is shown.
            tl.RequestLayout();
            this.RequestLayout();
        }
    }
}
