/*
 * Replaces the navigation page renderer to paint a background bitmap behind the pages and to give
 * the toolbar a bitmap of a solid colour with a logo on it. Both bitmaps are built once, at the
 * first draw and the first layout, and kept in fields, so later size changes reuse them.
 * OnElementChanged clears the will-not-draw flag; without that, a view group's OnDraw would not be
 * called and no background would appear.
 */
using System;
using Android.Graphics.Drawables;
using Android.Widget;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

using App2;
using App2.Droid;
using Android.Support.V4.Content;
using static Android.Support.V4.Widget.SwipeRefreshLayout;
using Android.Animation;


[assembly: ExportRenderer(typeof(NavigationPage), typeof(CustomNavigationPageRenderer))]
namespace App2.Droid
{
    public class CustomNavigationPageRenderer : NavigationPageRenderer
    {
        /// <summary>
        /// Scaled to the view's size at the first draw.
        /// </summary>
        Bitmap bgnd;
        Android.Graphics.Drawables.BitmapDrawable mDrawable;
        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            // Child views are drawn after OnDraw, so the bitmap ends up behind the pages.
            base.OnDraw(canvas);
            if (bgnd == null)
            {
                //Bitmap for Background image
                var bgndBitmap = global::Android.Graphics.BitmapFactory.DecodeResource(Resources, App2.Droid.Resource.Drawable.Background);
                                    
                //Resize background image
                bgnd = Android.Graphics.Bitmap.CreateScaledBitmap(bgndBitmap, Width, Height, true);
                bgndBitmap.Recycle();
                
            }
            //Draw image
            canvas.DrawBitmap(bgnd, 0, 0, null);
        }
        
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            var toolbar = this.FindViewById<Android.Support.V7.Widget.Toolbar>(App2.Droid.Resource.Id.action_bar);
            // The toolbar bitmap is sized from the toolbar as laid out the first time.
            if (mDrawable == null)
            {
                // Rgb565 has no alpha channel; the solid fill covers the whole bitmap anyway.
                Bitmap bitmapb = Bitmap.CreateBitmap(toolbar.Width, toolbar.Height, Bitmap.Config.Rgb565);
                Canvas canvasb = new Canvas(bitmapb);
                canvasb.DrawColor(Android.Graphics.Color.Rgb(0, 100, 160));
                

                Drawable dndrawable = ContextCompat.GetDrawable(this.Context, Resource.Drawable.QUARIREX_Logo);
                // The logo sits at one ninth of the width, vertically centred; the bottom value is
                // its top plus its height.
                dndrawable.SetBounds(toolbar.Width / 9, toolbar.Height / 2 - dndrawable.IntrinsicHeight / 2, (toolbar.Width / 9) + dndrawable.IntrinsicWidth, (toolbar.Height / 2 - dndrawable.IntrinsicHeight / 2) + dndrawable.IntrinsicHeight);
                // Example: a 900 by 112 toolbar with a 200 by 56 logo gives bounds 100, 28, 300,
                // 84.
                dndrawable.Draw(canvasb);
                this.mDrawable = new BitmapDrawable(this.Resources, bitmapb);
            }
            // Set again on every layout, so the cached bitmap stays the toolbar background.
            toolbar.SetBackground(this.mDrawable);

        }


        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {

            base.OnElementChanged(e);
            try
            {
                // Lets OnDraw run for this view group; any exception here is ignored.
                SetWillNotDraw(false);
            }
            catch (Exception)
            {

            }
        }
    }
}
