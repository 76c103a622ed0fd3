/*
 * Builds a settings screen: a blue frame holding a title and an Equalizer button, centered in a
 * fixed-height grid, with a hidden version label beneath it. Pressing the button asks the running
 * App's tab holder to switch to the equalizer page. Tapping the title increments a counter, and
 * from the sixth tap the version label is shown. updateVersionData fills that label at any time,
 * whether or not it is visible yet.
 */
using System;

using Xamarin.Forms;

namespace App2.Pages
{
    public class ExtSettings_Page : ContentPage
    {
        /// <summary>
        /// Counts taps on the title and is never reset, so once it passes 5 the label stays
        /// visible.
        /// </summary>
        public int showVersionInfoTrigger = 0;


        Label lab_title, lab_versionData;
        Button btn_Go2Equalizer;

        App currentApp;
        public ExtSettings_Page()
        {
            lab_title = new Label
            {
                Text = "SETTINGS",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment=TextAlignment.Center,
                TextColor = Color.FromHex("#cdcdcd"),
                FontSize = 32,
                FontFamily = Device.OnPlatform("Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null)
            };
            lab_versionData = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#000000"),
                FontSize = 10,
                FontFamily = Device.OnPlatform("Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null)
            };

            btn_Go2Equalizer = new Button();

            // Captured once here, so the page must be built after the App is current; the cast
            // throws if Application.Current is not an App.
            currentApp = (App)Xamarin.Forms.Application.Current;


            // Starts hidden, so text set through updateVersionData is not seen until the title has
            // been tapped six times.
            lab_versionData.IsVisible = false;

            btn_Go2Equalizer.Text = "Equalizer";
            btn_Go2Equalizer.BackgroundColor = Color.FromHex("#ffffff");
            btn_Go2Equalizer.FontFamily = Device.OnPlatform("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null);
            btn_Go2Equalizer.TextColor = Color.FromHex("#1768a6");
            btn_Go2Equalizer.BorderColor = Color.FromHex("#1768a6");
            btn_Go2Equalizer.Margin = 10;


            Title = "";
            Icon = "settings.png";
            BackgroundColor = Color.Transparent;

            var settingsLayout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Spacing = 0,
                WidthRequest = 300,
                Children = {

                    lab_title,

                    new Label { HeightRequest = 30},


                    btn_Go2Equalizer,

                    new Label { HeightRequest = 80},

                }
            };


            var frame = new Frame
            {
                BackgroundColor = Color.FromHex("#1768a6"),
                OutlineColor = Color.FromHex("#1768a6"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                HasShadow = false,
                Content = settingsLayout
            };

            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            // Three fixed rows: 75 units of top space, 262 for the frame and 35 for the version
            // label.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(75) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(262) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(35) });

            // Five equal star columns; with a span of 3 starting at column 1, a fifth of the width
            // stays empty on each side, e.g. 80, 240 and 80 on a 400-wide page.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });


            // Column 1, row 1; the version label goes in row 2 directly under the frame.
            grid.Children.Add(frame, 1, 1);
            Grid.SetColumnSpan(frame, 3);
            grid.Children.Add(lab_versionData, 1, 2);
            Grid.SetColumnSpan(lab_versionData, 3);

            btn_Go2Equalizer.Clicked += btn_Go2Equalizer_Clicked;

            lab_title.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    showVersionInfoTrigger++;
                    // Taps one to five change nothing; the sixth makes the count 6, which is over
                    // 5, and shows the label.
                    if (showVersionInfoTrigger > 5)
                    {
                        lab_versionData.IsVisible = true;
                    }
                })
            
            });

            Content = grid;

        }

        void btn_Go2Equalizer_Clicked(object sender, EventArgs e)
        {
            // Relies on _TabPageHolder being set on the App by the time the button is pressed.
            currentApp._TabPageHolder.switchToEqualizerPage();
        }


        public void updateVersionData(string hwVersion, string swVersion)
        {
            // For example, "1.2" and "3.4" give "HW Version: 1.2 / SW Version: 3.4"; a null
            // argument is concatenated as an empty string.
            lab_versionData.Text = "HW Version: " + hwVersion + " / SW Version: " + swVersion;
        }

    }
}
