/*
 * Registers the "CustomEffects.BlueSliderEffect" platform effect, which restyles an Android slider
 * when it is attached: it adds left padding and tints the track and the thumb with two fixed
 * colours.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Graphics;

[assembly: ResolutionGroupName("CustomEffects")]
[assembly: ExportEffect(typeof(App2.Droid.BlueSliderEffect), "BlueSliderEffect")]

namespace App2.Droid
{
    public class BlueSliderEffect : PlatformEffect
    {
        public BlueSliderEffect()
        {
            
        }

        protected override void OnAttached()
        {
            var seekbar = (SeekBar)Control;
            seekbar.SetPadding(15, 0, 0, 0);
            // SrcIn keeps each drawable's shape, taken from its alpha, and replaces its colours
            // with the one given.
            seekbar.ProgressDrawable.SetColorFilter(new PorterDuffColorFilter(Xamarin.Forms.Color.FromHex("#a1a1a1").ToAndroid(), PorterDuff.Mode.SrcIn));
            seekbar.Thumb.SetColorFilter(new PorterDuffColorFilter(Xamarin.Forms.Color.FromHex("#1768a6").ToAndroid(), PorterDuff.Mode.SrcIn));
        }
        protected override void OnDetached()
        {

        }
    }
}
