/*
 * Renders PresetItemLayout and turns raw touches into gestures on the element. Touch and generic
 * motion events both go to one GestureDetector, whose listener calls the element: a single tap
 * raises OnSingleTapUp, and a scroll step of more than 20 pixels raises OnDeleteBtnSwiped. The
 * listener's element is replaced on every element change, so events reach the current element.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Support.Design.Widget;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Xamarin.Forms.Platform.Android.AppCompat;
using App2;
using App2.Droid;
using App2.Pages;
using Android.Support.V4.Content;
using Android.Support.V7.Graphics.Drawable;
using static Android.Graphics.Drawables.GradientDrawable;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Views.Animations;



[assembly: ExportRenderer(typeof(PresetItemLayout), typeof(PresetItemLayoutRendererAndroid))]
namespace App2.Droid
{
    public class PresetItemLayoutRendererAndroid : Xamarin.Forms.Platform.Android.ViewRenderer
    {
        readonly FancyGestureListener _listener;
        readonly GestureDetector _detector;
        PresetItemLayout actualElement;

        public PresetItemLayoutRendererAndroid()
        {
            _listener = new FancyGestureListener(); 
            _detector = new GestureDetector(_listener);                      
        }

  
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            if(e.NewElement == null)
            {
                // The handlers are removed when the element goes away.
                this.GenericMotion -= this.HandleGenericMotion;
                this.Touch -= this.HandleTouch;
            }

            // Subscribing only when there was no old element keeps a renderer reused for another
            // element from adding second handlers.
            if (e.OldElement == null)
            {
                
                this.GenericMotion += this.HandleGenericMotion;
                this.Touch += this.HandleTouch;

            }
            // A reused renderer acts on its new row.
            _listener.actualElement = (PresetItemLayout)e.NewElement;

        }

        void HandleTouch(object sender, TouchEventArgs e)
        {
            _detector.OnTouchEvent(e.Event);
        }

        void HandleGenericMotion(object sender, GenericMotionEventArgs e)
        {
            _detector.OnTouchEvent(e.Event);
        }
    }


    
    public class FancyGestureListener : GestureDetector.SimpleOnGestureListener
    {
        public PresetItemLayout actualElement;
        public override bool OnSingleTapUp(MotionEvent e)
        {
            System.Console.WriteLine("OnSingleTapUp");
            actualElement.OnSingleTapUp(new EventArgs());
            return base.OnSingleTapUp(e);
        }
        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            System.Console.WriteLine("OnScroll " + distanceX);
            // distanceX is the previous X minus the current X, so a value above 20 is a leftward
            // step of more than 20 pixels since the last scroll event. Every such step raises the
            // event, so one fast swipe can raise it more than once.
            if (distanceX > 20)
            {
                actualElement.OnDeleteBtnSwiped(new EventArgs());
            }
            else
                if(e2.EventTime - e1.DownTime > 500)
                return true;

            return base.OnScroll(e1, e2, distanceX, distanceY);
        }

        
    }

}
