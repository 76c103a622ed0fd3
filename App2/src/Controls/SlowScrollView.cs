/*
 * Drives the sideways scroll with one 50 ms timer that starts when Enable changes from false to
 * true and stops itself on the first tick that finds Enable false. Each tick either waits out a
 * pause or moves by 1 or 3 units. After the end pause the view jumps back to the start.
 */
using System;
using Xamarin.Forms;

namespace App2
{
    /// <summary>
    /// Scrolls its content sideways while Enable is true and the content is wider than the view,
    /// pausing Constants.animationStartDelay ticks at the start and animationEndDelay at the end.
    /// </summary>
    public class SlowScrollView : ScrollView
    {
        public ScrollSpeedEnum Speed = ScrollSpeedEnum.Normal;

        private bool _Enable;
        private double _Position;
        private int _PauseTicks = Constants.animationStartDelay;

        public bool Enable
        {
            get { return _Enable; }
            set
            {
                if (value && !_Enable)
                {
                    _Position = 0;
                    _PauseTicks = Constants.animationStartDelay;
                    Device.StartTimer(TimeSpan.FromMilliseconds(50), scrollTick);
                }
                _Enable = value;
            }
        }

        private bool scrollTick()
        {
            if (!_Enable)
                return false;
            double range = Content == null ? 0 : Content.Width - Width;
            // Content that fits leaves the pause counter untouched. Because the decrement comes
            // after the test, a pause of N skips N ticks and movement resumes on the next one.
            if (range <= 0 || _PauseTicks-- > 0)
                return true;

            if (_Position >= range)
            {
                _Position = 0;
                _PauseTicks = Constants.animationStartDelay;
            }
            else
            {
                // Example: with a range of 10 at Fast speed the position goes 3, 6, 9, then is
                // clamped to 10. The end pause follows, and the next tick resets the position to 0
                // and starts the start pause.
                _Position = Math.Min(range, _Position + (Speed == ScrollSpeedEnum.Fast ? 3 : 1));
                if (_Position >= range)
                    _PauseTicks = Constants.animationEndDelay;
            }
            ScrollToAsync(_Position, 0, false);
            return true;
        }
    }
}
