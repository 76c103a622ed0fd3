using System;
using Xamarin.Forms;

namespace App2
{
    /// <summary>
    /// The slider of the volume and equalizer controls; platform effects style it.
    /// </summary>
    public class SliderX : Slider
    {
    }

    /// <summary>
    /// A content page that the Android head draws with its own page renderer.
    /// </summary>
    public class CustomPage : ContentPage
    {
    }

    public class USBStateEventArgs : EventArgs
    {
        public bool USBState { get; private set; }

        public USBStateEventArgs(bool state)
        {
            USBState = state;
        }
    }
}
