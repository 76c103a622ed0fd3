/*
 * Builds an AM radio screen entirely in code. The screen has a framed frequency readout with a
 * read-only position slider, previous and next tuning taps, two station-list buttons and a volume
 * row with a mute icon. Taps and volume slider moves become commands queued on the shared
 * App._MMUInterface. updateAMTuningFrequency and changeVolMuteIcon are the entry points for
 * showing device state, and they write to controls the constructor creates, so they rely on
 * construction having finished.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Pages
{
    public class AM_Page : ContentPage
    {
        /// <summary>
        /// Held as App so the station-list tap handlers can reach its _TabPageHolder; the cast in
        /// the constructor throws InvalidCastException if App.Current is some other Application
        /// type.
        /// </summary>
        App currentApp;

        /// <summary>
        /// Range -30 to 10, starting at 10; after construction every change is sent to the device
        /// through OnAMvolSliderValueChanged.
        /// </summary>
        public SliderX amVolSlider;
        /// <summary>
        /// Display only: it is disabled so it cannot be dragged, and its 0 to 100 position is
        /// written by updateAMTuningFrequency to show where the tuned frequency sits in the band.
        /// </summary>
        public Slider amFreqSlider;

        // Lables
        private Label lab_deviceDataAMStationName;
        private Label lab_deviceData_AMFrequency;
        
        // Image
        public Image imgBtn_sendCMD_volMute;

        public AM_Page()
        {
            // Get the current app object
            currentApp = (App)App.Current;

            // Initialization
            amVolSlider = new SliderX
            {
                // Range of the slider
                Minimum = -30,
                Maximum = 10,
                Value = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 50,
                Margin = new Thickness( 0, 0, 30, 0 ),
            };

            amFreqSlider = new Slider
            {
                Minimum = 0,
                Maximum = 100,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsEnabled = false,
            };

            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // iOS gets a font family name, Android a path into the bundled ttf file, and the third
            // platform keeps the default font.
            lab_deviceDataAMStationName = new Label
            {
                HeightRequest = 40,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex ( "#cdcdcd" ),
                FontSize = 32,
                FontFamily = Device.OnPlatform ( "Roboto-ThinItalic", "Roboto-ThinItalic.ttf#Roboto-ThinItalic", null)
            };

            lab_deviceData_AMFrequency = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex ( "#cdcdcd" ),
                FontSize = 40,
                FontFamily = Device.OnPlatform ( "Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null )
            };

            imgBtn_sendCMD_volMute = new Image
            {
                Source = "speaker_high.png",
                HeightRequest = 32,
                WidthRequest = 32, 
            };
            
            
            Icon = "AM_icon_high.png";
            
            Title = "AM";

            var label_AM = new Label
            {
                Text = "AM",
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex ( "#FFFFFF" ),
                FontSize = 32,
                FontFamily = Device.OnPlatform ( "Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null )
            };

            // These texts must stay in step with the AM band in AppConstants, which
            // updateAMTuningFrequency maps onto the slider's 0 and 100 positions.
            var label_minAMFreq = new Label
            {
                Text = "522 kHz",
                TextColor = Color.FromHex ( "#FFFFFF" ),
                HeightRequest = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                FontFamily = Device.OnPlatform ( "Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null )
            };

            var label_maxAMFreq = new Label
            {
                Text = "1620 kHz",
                TextColor = Color.FromHex ( "#FFFFFF" ),
                HeightRequest = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                FontFamily = Device.OnPlatform ( "Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null )
            };

            var imgBtn_PrevAMStation = new Image
            {
                Source = "prev_high",
                HeightRequest = 32,
                WidthRequest = 32,
            };
            // Each tap queues a tune-down command; the next button below does the same with
            // MMU_AM_tuneUp and the same two flags.
            imgBtn_PrevAMStation.GestureRecognizers.Add ( new TapGestureRecognizer
            {
                Command = new Command ( () =>
                {
                    App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_AM_tuneDown, true, true );
                } )
            } );

            var imgBtn_NextAMStation = new Image
            {
                Source = "next_high",
            };
            imgBtn_NextAMStation.GestureRecognizers.Add ( new TapGestureRecognizer
            {
                Command = new Command ( () =>
                {
                    App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_AM_tuneUp, true, true );
                } )
            } );

            var imgBtn_showStationList = new Image
            {
                Source = "showStationList.png",
                HeightRequest = 32,
                WidthRequest = 32,
            };
            imgBtn_sendCMD_volMute.GestureRecognizers.Add ( new TapGestureRecognizer
            {
                Command = new Command ( () =>
                {
                    // The tap only queues the mute command and does not change the icon; the icon
                    // is swapped by changeVolMuteIcon. Unlike the tuning taps, this call passes
                    // false as the last flag.
                    App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_Mute, true, false);

                } )
            } );
            imgBtn_showStationList.GestureRecognizers.Add ( new TapGestureRecognizer
            {
                Command = new Command ( () =>
                {
                    // Both station-list buttons go to the same AM station page and differ only in
                    // the flag: this list button passes false, the add button below passes true.
                    currentApp._TabPageHolder.switchToAMStationPage(false);
                } )
            } );

            var imgBtn_addStationList = new Image
            {
                Source = "addToStationList.png",
                HeightRequest = 32,
                WidthRequest = 32,
            };
            imgBtn_addStationList.GestureRecognizers.Add ( new TapGestureRecognizer
            {
                Command = new Command ( () =>
                {
                    currentApp._TabPageHolder.switchToAMStationPage(true);
                } )
            } );

            this.BackgroundColor = Color.Transparent;

            // Square contains Frequency scale slider and preset and current frequency
            var TopHolderGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = new GridLength(40) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength( 0.5, GridUnitType.Star ) },
                    new ColumnDefinition { Width = new GridLength( 2  , GridUnitType.Star ) },
                    new ColumnDefinition { Width = new GridLength( 5  , GridUnitType.Star ) },
                    new ColumnDefinition { Width = new GridLength( 2  , GridUnitType.Star ) },
                    new ColumnDefinition { Width = new GridLength( 0.5, GridUnitType.Star ) }
                }
            };

            // The add and list buttons fill columns 1 and 3 across both rows, while the AM caption
            // sits in the wide middle column of the 40-unit second row, below a 20-unit first row.
            TopHolderGrid.Children.Add ( imgBtn_addStationList, 1,0  );
            Grid.SetRowSpan ( imgBtn_addStationList, 2 ); 
            TopHolderGrid.Children.Add ( label_AM                   , 2,1  );
            TopHolderGrid.Children.Add ( imgBtn_showStationList     , 3,0  );
            Grid.SetRowSpan ( imgBtn_showStationList,2);

            // The fixed 60-unit columns at either end hold the band-edge labels. The slider spans
            // columns 1 to 3 in row 1, so its ends line up with those labels. The 10-unit outer
            // columns keep it off the frame edge.
            var AMFreqGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(10) },
                    new RowDefinition { Height = new GridLength(10) },
                    new RowDefinition { Height = new GridLength(20) },
                    new RowDefinition { Height = new GridLength(10) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 10 },
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star ) },
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = 10 }
                }
            };

            AMFreqGrid.Children.Add ( amFreqSlider, 1, 1 );
            Grid.SetColumnSpan ( amFreqSlider, 3 );
            AMFreqGrid.Children.Add ( label_minAMFreq, 1, 2 );
            AMFreqGrid.Children.Add ( label_maxAMFreq, 3, 2 );
            // Effect.Resolve looks up the platform effect registered under this group-qualified
            // name and attaches it to style the track.
            amFreqSlider.Effects.Add ( Effect.Resolve ( "CustomEffects.TrackSliderEffect" ) );

            // The empty Labels with a HeightRequest act only as vertical spacers of 20, 40 and 10
            // units. Spacing is 0, so these are the only gaps between the rows.
            var StackLayoutGrid = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Spacing = 0,
                Children =
                {
                    TopHolderGrid,
                    new Label { HeightRequest = 20 },
                    lab_deviceData_AMFrequency,
                    new Label { HeightRequest = 40 },
                    new Label { HeightRequest = 10 },
                    AMFreqGrid
                }
            };

            var squareForStationAndFreq = new Frame
            {
                BackgroundColor = Color.FromHex ( "#0c568f" ),
                Content = StackLayoutGrid,
                Padding = 0,
                OutlineColor = Color.FromHex ( "#0c568f" ),
                HasShadow = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };

            // Square for Volume
            var VolumeGrid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(40) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 18 },
                    new ColumnDefinition { Width = 40 },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star ) },
                    new ColumnDefinition { Width = 18 },
                }
            };

            VolumeGrid.Children.Add ( imgBtn_sendCMD_volMute, 1, 0 );
            VolumeGrid.Children.Add ( amVolSlider, 2, 0 );
            Grid.SetColumnSpan ( amVolSlider, 3 );
            amVolSlider.Effects.Add ( Effect.Resolve ( "CustomEffects.VolumeSliderEffect" ) );

            // Station, Frequency and Volume Grid
            var allStationFreqVolGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star ) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star ) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star ) },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star ) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star ) },
                    new RowDefinition { Height = new GridLength(3, GridUnitType.Star ) }

                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star ) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star ) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star ) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star ) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star ) }
                }
            };

            // The star rows weigh 1, 10, 1, 2, 1 and 3, so the frame row takes 10/18 of the
            // height; on a page 720 units tall that is 400 units. It spans the middle three of
            // five equal columns.
            allStationFreqVolGrid.Children.Add ( squareForStationAndFreq, 1,1 );
            Grid.SetColumnSpan ( squareForStationAndFreq, 3 );

            // Previous and next sit in row 3, under the outer edges of the frame, in columns 1 and
            // 3.
            allStationFreqVolGrid.Children.Add ( imgBtn_PrevAMStation, 1, 3 );
            allStationFreqVolGrid.Children.Add ( imgBtn_NextAMStation, 3, 3 );

            // The volume row uses the bottom row and all five columns, so it runs the full page
            // width.
            allStationFreqVolGrid.Children.Add ( VolumeGrid, 0, 5 );
            Grid.SetColumnSpan ( VolumeGrid, 5 );

            // Content
            Content = allStationFreqVolGrid;

            // Register for event
            amVolSlider.ValueChanged += OnAMvolSliderValueChanged;
        }

        /// <summary>
        /// The handler is attached at the end of the constructor, so the initial Value of 10 sends
        /// nothing. Each later change sets disableVolUpdate and stores the new level on the
        /// interface before queuing MMU_Volume_SetValue, so the level is in place when the command
        /// is added.
        /// </summary>
        public void OnAMvolSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            App._MMUInterface.disableVolUpdate = true;
            // The sbyte cast truncates toward zero, so a drag to -12.7 sends -12. Every value in
            // the slider's -30 to 10 range fits in an sbyte.
            App._MMUInterface.setVolumeToValue = (sbyte)e.NewValue;
            App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_SetValue, true, false);
        }

        public void updateAMTuningFrequency( int AMTuningFrequency ) 
        {
            // This is integer division done before the value becomes a double, so any remainder is
            // dropped: 107100 gives 1071 and 107199 also gives 1071.
            double AMTuningFrequencyKiloHertz = AMTuningFrequency / 100;
            lab_deviceData_AMFrequency.Text = AMTuningFrequencyKiloHertz.ToString() + " kHz";
            // The frequency is mapped linearly onto 0 to 100 using the AppConstants band edges.
            // With edges of 522 and 1620, a frequency of 1071 kHz gives (1071 - 522) * 100 / 1098
            // = 50, the middle of the track. The displayed text uses the same kHz value.
            amFreqSlider.Value = (AMTuningFrequencyKiloHertz - AppConstants.AM_LOWER_FREQ) * 100 / (AppConstants.AM_UPPER_FREQ - AppConstants.AM_LOWER_FREQ);
        }

        /// <summary>
        /// The icon is replaced only when the mute state differs from the previous one passed in.
        /// When both flags are equal, nothing is touched, even if the current image does not match
        /// the state.
        /// </summary>
        public void changeVolMuteIcon( bool deviceDataMuteActive, bool MuteActivePrev )
        {
            if ( deviceDataMuteActive != MuteActivePrev )
            {
                if ( deviceDataMuteActive == true)
                {
                    imgBtn_sendCMD_volMute.Source = "speaker_mute_high.png";
                }
                else
                {
                    imgBtn_sendCMD_volMute.Source = "speaker_high.png";
                }
            }
        }
    }
}
