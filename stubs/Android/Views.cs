// Stand-in for Android's views, drawing and support-library widgets as the head's renderers and
// effect call them. Nothing is drawn: views keep their children, ids and touch handlers only.
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum WindowFeatures
    {
        ActionBarOverlay = 9,
    }

    [Flags]
    public enum SystemUiFlags
    {
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        HideNavigation = 0x2,
        ImmersiveSticky = 0x1000,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        LayoutNoLimits = 0x200,
    }

    public class Window
    {
        public View DecorView { get; } = new View();

        /// <summary>
        /// Ignores both arguments, where Android changes the window flags selected by mask.
        /// </summary>
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
        }
    }

    public class MotionEvent
    {
        public long EventTime { get; set; }
        public long DownTime { get; set; }
    }

    public class View : Java.Lang.Object
    {
        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class TouchEventArgs : EventArgs
        {
            public MotionEvent Event { get; set; }
            public bool Handled { get; set; }
        }

        public class GenericMotionEventArgs : EventArgs
        {
            public MotionEvent Event { get; set; }
            public bool Handled { get; set; }
        }

        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<GenericMotionEventArgs> GenericMotion;

        public int Id { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public ViewGroup Parent { get; internal set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        /// <summary>
        /// Always the application context in this stub; on Android a view returns the context it
        /// was created with.
        /// </summary>
        public Android.Content.Context Context { get { return Android.App.Application.Context; } }
        public Android.Content.Res.Resources Resources { get { return Context.Resources; } }

        /// <summary>
        /// A touch on the view: raises Touch and tells whether a handler took it.
        /// </summary>
        public bool DispatchTouch(MotionEvent e)
        {
            TouchEventArgs args = new TouchEventArgs { Event = e };
            Touch?.Invoke(this, args);
            // Only this view's Touch handlers and OnTouchEvent run; children are not reached,
            // unlike Android's touch dispatch.
            return args.Handled || OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        /// <summary>
        /// The listener is dropped here, while Android calls it before the view's own touch
        /// handling.
        /// </summary>
        public void SetOnTouchListener(IOnTouchListener listener)
        {
        }

        public void SetBackgroundColor(Color color)
        {
        }

        public void SetBackground(Drawable drawable)
        {
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void SetWillNotDraw(bool willNotDraw)
        {
        }

        public void RequestLayout()
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public T FindViewById<T>(int id) where T : View
        {
            if (Id == id && this is T)
                return (T)this;
            ViewGroup group = this as ViewGroup;
            if (group != null)
                for (int i = 0; i < group.ChildCount; i++)
                {
                    T found = group.GetChildAt(i).FindViewById<T>(id);
                    if (found != null)
                        return found;
                }
            return null;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public int ChildCount
        {
            get { return children.Count; }
        }

        public View GetChildAt(int index)
        {
            return children[index];
        }

        public void AddView(View child)
        {
            // Re-parents a child that already has a parent, where Android throws
            // IllegalStateException.
            child.Parent = this;
            children.Add(child);
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    public class GestureDetector
    {
        public interface IOnGestureListener
        {
            bool OnSingleTapUp(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnSingleTapUp(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                return false;
            }
        }

        public GestureDetector(IOnGestureListener listener)
        {
        }

        /// <summary>
        /// Always false and never calls the listener, unlike Android, which detects taps and
        /// scrolls and reports them.
        /// </summary>
        public bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
    }
}

namespace Android.Animation
{
    public class ValueAnimator : Java.Lang.Object
    {
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public int Value;

        public Color(int argb)
        {
            Value = argb;
        }

        public static Color LightGray { get { return new Color(unchecked((int)0xFFD3D3D3)); } }

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(unchecked((int)0xFF000000) | (red << 16) | (green << 8) | blue);
        }
    }

    public class Paint : Java.Lang.Object
    {
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuff
    {
        public enum Mode
        {
            SrcIn = 5,
        }
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        public class Config
        {
            public static readonly Config Rgb565 = new Config();
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap();
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap();
        }

        public void Recycle()
        {
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            // Returns an empty bitmap whatever the id, where Android decodes the resource or
            // returns null.
            return new Bitmap();
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }

        public void DrawColor(Color color)
        {
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int IntrinsicWidth { get; set; }
        public int IntrinsicHeight { get; set; }

        public void SetBounds(int left, int top, int right, int bottom)
        {
        }

        public void SetColorFilter(ColorFilter filter)
        {
        }

        public void Draw(Canvas canvas)
        {
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap)
        {
        }
    }

    public class GradientDrawable : Drawable
    {
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Shape : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    public class SeekBar : Android.Views.View
    {
        public Drawable ProgressDrawable { get; } = new Drawable();
        public Drawable Thumb { get; } = new Drawable();
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Android.Content.Context context, int id)
        {
            return new Drawable();
        }

        public static int GetColor(Android.Content.Context context, int id)
        {
            // Always 0, that is transparent, whatever the id; Android returns the resource's
            // color.
            return 0;
        }
    }
}

namespace Android.Support.V4.View
{
    public class ViewPager : Android.Views.ViewGroup
    {
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : Android.Views.ViewGroup
    {
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
    }
}

namespace Android.Support.V7.Graphics.Drawable
{
    public class DrawerArrowDrawable : Android.Graphics.Drawables.Drawable
    {
    }
}

namespace Android.Support.Design.Widget
{
    public class TabLayout : Android.Views.ViewGroup
    {
        public interface IOnTabSelectedListener
        {
            void OnTabSelected(Tab tab);
            void OnTabUnselected(Tab tab);
            void OnTabReselected(Tab tab);
        }

        public class Tab : Java.Lang.Object
        {
            public int Position { get; set; }
        }

        public class TabView : Android.Views.ViewGroup
        {
            public Tab Tab { get; set; }
            public IOnTabSelectedListener Listener { get; set; }

            public override bool OnTouchEvent(Android.Views.MotionEvent e)
            {
                // Reports every touch as a selection, even on the current tab; Android's TabLayout
                // calls OnTabReselected for that and OnTabUnselected for the previous tab.
                Listener.OnTabSelected(Tab);
                return true;
            }
        }
    }
}
