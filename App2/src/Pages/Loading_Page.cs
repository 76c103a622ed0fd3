/*
 * A full-screen page in a fixed dark blue, with a centred white caption above a running activity
 * indicator, all built in the constructor; it keeps no state and reacts to no events.
 */
using Xamarin.Forms;

namespace App2.Pages
{
    /// <summary>
    /// Shown while no box answers: at the start and after the link is lost.
    /// </summary>
    public class Loading_Page : ContentPage
    {
        public Loading_Page()
        {
            BackgroundColor = Color.FromHex("#0c568f");
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label
                    {
                        Text = "Connecting to the media box ...",
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor = Color.FromHex("#FFFFFF"),
                        FontSize = 32,
                        FontFamily = Device.OnPlatform("Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null),
                    },
                    new ActivityIndicator { IsRunning = true, Color = Color.FromHex("#FFFFFF") },
                }
            };
        }
    }
}
