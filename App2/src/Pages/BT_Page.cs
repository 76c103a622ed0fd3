/*
 * Builds a page for BT playback: a cover image, a scrolling one-line track text, a read-only
 * position slider with time labels, prev/play/next buttons and a volume row with a mute icon. Taps
 * and volume changes do not act directly; they queue commands on the shared App._MMUInterface
 * object. Incoming device state arrives through the public update and change methods, which write
 * labels, the sliders and the icon file names. A new cover lookup starts only when album or artist
 * changes, keyed on the label texts, and results that no longer match those labels are dropped.
 */
using Xamarin.Forms;
using System;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace App2.Pages
{
    public class BT_Page : ContentPage
    {
        /// <summary>
        /// Holds the continuation task of the most recent cover search; each setAlbumCover call
        /// overwrites it.
        /// </summary>
        Task searchCover = null;
        ImageSource placeholder = null;
        public Image AlbumCover;
        public Label btTextScrollContent;
        /// <summary>
        /// Horizontally scrolling container for btTextScrollContent; scrolling is switched on in
        /// OnAppearing and off in OnDisappearing.
        /// </summary>
        SlowScrollView btTextScroll;


        public Label lab_deviceData_BTArtistName;
        public Label lab_deviceData_BTAlbumName;
        public Label lab_deviceData_BTTitleName;
        public Slider BTTrackSlider;
        public Label lab_deviceData_BTTrackTotalTime;
        public Label lab_deviceData_BTTrackPlayTime;

        public SliderX BTVolSlider;
        public Image imgBtn_sendCMD_volMute;
        public Image imgBtn_sendCMD_bt_Play;
        public Image imgBtn_sendCMD_bt_Repeat;
        public Image imgBtn_sendCMD_bt_Shuffle;

        /// <summary>
        /// Resets the play button to its play icon, stops the text scroller and writes 0 to
        /// SetBTPlayState, the same value the play tap writes after queuing a command.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The icon change is posted to the main thread, so it takes effect after this method
            // returns.
            updateBTPlayState(false, false);
            btTextScroll.Enable = false;
            App._MMUInterface.SetBTPlayState = 0;
        }

        /// <summary>
        /// Creates every control first, then wires the tap commands, then nests the grids into a
        /// 5-column contentBox; the volume handler is attached last so the initial Value of 10
        /// queues no command.
        /// </summary>
        public BT_Page()
        {
            placeholder = ImageSource.FromResource("placeholder.png");
            // A string Source becomes a FileImageSource, which setPlaceholderImage relies on when
            // it tests whether the placeholder is already shown.
            AlbumCover = new Image { Source = "placeholder.png" };

            btTextScrollContent = new Label
            {
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex("#1768a6"),
                FontSize = 32,
                FontFamily = Device.OnPlatform(
                                iOS: "Roboto-Thin",
                                Android: "Roboto-Thin.ttf#Roboto-Thin",
                                WinPhone: null)
            };

            btTextScroll = new SlowScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Horizontal,
            };

            lab_deviceData_BTArtistName = new Label
            {
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex("#1768a6"),
                FontSize = 32,
                FontFamily = Device.OnPlatform(
                                iOS: "Roboto-Thin",
                                Android: "Roboto-Thin.ttf#Roboto-Thin",
                                WinPhone: null)
            };

            lab_deviceData_BTAlbumName = new Label
            {
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex("#1768a6"),
                FontSize = 32,
                FontFamily = Device.OnPlatform(
                                iOS: "Roboto-Regular",
                                Android: "Roboto-Regular.ttf#Roboto-Regular",
                                WinPhone: null)
            };

            lab_deviceData_BTTitleName = new Label
            {
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex("#1768a6"),
                FontSize = 32,
                FontFamily = Device.OnPlatform(
                                iOS: "Roboto-ThinItalic",
                                Android: "Roboto-ThinItalic.ttf#Roboto-ThinItalic",
                                WinPhone: null)
            };

            // Disabled, so the user cannot seek; only updateBTTrackData moves it, and
            // Xamarin.Forms clamps its Value to 0..100.
            BTTrackSlider = new Slider
            {
                Minimum = 0,
                Maximum = 100,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsEnabled = false
            };

            lab_deviceData_BTTrackTotalTime = new Label
            {
                TextColor = Color.FromHex("#FFFFFF"),
                HeightRequest = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                FontFamily = Device.OnPlatform(
                                iOS: "Roboto-Medium",
                                Android: "Roboto-Medium.ttf#Roboto-Medium",
                                WinPhone: null)
            };

            lab_deviceData_BTTrackPlayTime = new Label
            {
                TextColor = Color.FromHex("#FFFFFF"),
                HeightRequest = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                FontFamily = Device.OnPlatform(
                                iOS: "Roboto-Medium",
                                Android: "Roboto-Medium.ttf#Roboto-Medium",
                                WinPhone: null)
            };

            // Range -30..10; OnbtvolSliderValueChanged casts the value to sbyte, so 5.7 becomes 5
            // and -12.4 becomes -12.
            BTVolSlider = new SliderX
            {
                Minimum = -30,
                Maximum = 10,
                Value = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 50
            };

            imgBtn_sendCMD_volMute = new Image
            {
                Source = "speaker_high.png",
                HeightRequest = 32,
                WidthRequest = 32
            };

            // Must stay a file-based source, because updateBTPlayState casts Source to
            // FileImageSource to read its file name.
            imgBtn_sendCMD_bt_Play = new Image
            {
                Source = "play_high.png",
            };
            imgBtn_sendCMD_bt_Repeat = new Image
            {
                Source = "repeat_high.png",
            };
            imgBtn_sendCMD_bt_Shuffle = new Image
            {
                Source = "shuffle_high.png",
            };

            BackgroundColor = Color.Transparent;

            btTextScroll.Content = btTextScrollContent;
            btTextScroll.Speed = ScrollSpeedEnum.Fast;
            btTextScroll.Margin = new Thickness(20, 0, 20, 0);
            // On iOS only, adds a 30-unit right margin to the volume slider.
            if (Device.OS == TargetPlatform.iOS)
            {
                BTVolSlider.Margin = new Thickness(0, 0, 30, 0);
            }

            Label btLogoLab = new Label
            {
                Text = "BT",
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#cdcdcd"),
                FontSize = 32,
                FontFamily = Device.OnPlatform(
                       iOS: "Roboto-Thin",
                       Android: "Roboto-Thin.ttf#Roboto-Thin",
                       WinPhone: null)
            };


            Image imgBtn_sendCMD_bt_Prev = new Image
            {
                Source = "prev_high.png",
                HeightRequest = 32,
                WidthRequest = 32
            };
            // Prev and next queue their commands with both flags true; the play and mute taps pass
            // true, false.
            var imgBtn_sendCMD_bt_PrevTapGestureItem = new TapGestureRecognizer { Command = new Command(() => {
                    App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_BT_prev, true, true);
            })};
            imgBtn_sendCMD_bt_Prev.GestureRecognizers.Add(imgBtn_sendCMD_bt_PrevTapGestureItem);
            
            Image imgBtn_sendCMD_bt_Next = new Image
            {
                Source = "next_high.png",
            };
            var imgBtn_sendCMD_bt_NextTapGestureItem = new TapGestureRecognizer
            {
                Command = new Command(() => {
                    App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_BT_next, true, true);
                })
            };
            imgBtn_sendCMD_bt_Next.GestureRecognizers.Add(imgBtn_sendCMD_bt_NextTapGestureItem);

            var imgBtn_sendCMD_bt_PlayTapGestureItem = new TapGestureRecognizer
            {
                Command = new Command(() => {
                    // The command is chosen from BTIsPlaying at tap time: playing queues a pause,
                    // otherwise a play.
                    if (App._MMUInterface.BTIsPlaying)
                    {
                        App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_BT_Pause, true, false);
                    }
                    else
                    {
                        App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_BT_Play, true, false);
                    }

                    // Reads BTIsPlaying again and shows its opposite. As long as queuing has not
                    // changed the flag, the icon shows the requested state before the device
                    // reports back. Example: playing, so pause is queued and the icon becomes
                    // play_high.png.
                    updateBTPlayState(!App._MMUInterface.BTIsPlaying, false);
                    App._MMUInterface.SetBTPlayState = 0;
                })
            };
            imgBtn_sendCMD_bt_Play.GestureRecognizers.Add(imgBtn_sendCMD_bt_PlayTapGestureItem);

            // Each tap on the speaker icon queues a mute command; the icon itself changes only
            // through changeVolMuteIcon.
            var imgBtn_sendCMD_volMuteTapGestureItem = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_Mute, true, false);
                })
            };
            imgBtn_sendCMD_volMute.GestureRecognizers.Add(imgBtn_sendCMD_volMuteTapGestureItem);

            Icon = "BT_icon_high.png";
            Title = "BT";

            // The cover is 200 units tall on Android and 240 on other platforms.
            if (Device.OS == TargetPlatform.Android)
            {
                AlbumCover.HeightRequest = 200;
            }
            else
            {
                AlbumCover.HeightRequest = 240;
            }

            // Two rows (10 and 20 units) and three columns (50, star, 50). The position slider
            // spans all three columns in the top row, with the play time under its left end and
            // the remaining time under its right end.
            Grid gr_titleInfo = new Grid
            {
                Margin = new Thickness(20, 0, 20, 0)
            };
            gr_titleInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            gr_titleInfo.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            gr_titleInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            gr_titleInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gr_titleInfo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            // Overrides the white TextColor set in both time labels' initializers.
            lab_deviceData_BTTrackPlayTime.TextColor = Color.FromHex("#cdcdcd");
            lab_deviceData_BTTrackTotalTime.TextColor = Color.FromHex("#cdcdcd");

            // The effect is looked up by its registered name, so the string must match the
            // effect's export exactly.
            BTTrackSlider.Effects.Add(Effect.Resolve("CustomEffects.BlueSliderEffect"));

            gr_titleInfo.Children.Add(BTTrackSlider, 0, 0);
            Grid.SetColumnSpan(BTTrackSlider, 3);
            gr_titleInfo.Children.Add(lab_deviceData_BTTrackPlayTime, 0, 1);
            gr_titleInfo.Children.Add(lab_deviceData_BTTrackTotalTime, 2, 1);

            // Five equal columns with the buttons in columns 1 to 3, so the empty outer columns
            // keep the prev/play/next trio centred.
            Grid gr_sendCmd_button_row1_5Buttons = new Grid();
            gr_sendCmd_button_row1_5Buttons.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            gr_sendCmd_button_row1_5Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gr_sendCmd_button_row1_5Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gr_sendCmd_button_row1_5Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gr_sendCmd_button_row1_5Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gr_sendCmd_button_row1_5Buttons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            gr_sendCmd_button_row1_5Buttons.Children.Add(imgBtn_sendCMD_bt_Prev, 1, 0);
            gr_sendCmd_button_row1_5Buttons.Children.Add(imgBtn_sendCMD_bt_Play, 2, 0);
            gr_sendCmd_button_row1_5Buttons.Children.Add(imgBtn_sendCMD_bt_Next, 3, 0);

            // Columns of 18, 40, star and 18 units: the mute icon sits in the 40-unit column and
            // the volume slider takes the space to its right.
            Grid gr_sendCmd_button_row0_volSlider = new Grid();
            gr_sendCmd_button_row0_volSlider.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            gr_sendCmd_button_row0_volSlider.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });
            gr_sendCmd_button_row0_volSlider.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            gr_sendCmd_button_row0_volSlider.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gr_sendCmd_button_row0_volSlider.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(18) });

            gr_sendCmd_button_row0_volSlider.Children.Add(imgBtn_sendCMD_volMute, 1, 0);
            gr_sendCmd_button_row0_volSlider.Children.Add(BTVolSlider, 2, 0);
            Grid.SetColumnSpan(BTVolSlider, 3);
            BTVolSlider.Effects.Add(Effect.Resolve("CustomEffects.VolumeSliderEffect"));

            // These artist-label settings replace the left alignment and Thin font given in its
            // initializer.
            lab_deviceData_BTArtistName.HorizontalTextAlignment = TextAlignment.Center;
            lab_deviceData_BTArtistName.HorizontalOptions = LayoutOptions.Center;
            lab_deviceData_BTArtistName.TextColor = Color.FromHex("#1768a6");
            lab_deviceData_BTArtistName.FontFamily = Device.OnPlatform(
                iOS: "Roboto-Regular",
                Android: "Roboto-Regular.ttf#Roboto-Regular",
                WinPhone: null);

            // Outer layout with five equal columns; the cover spans the middle three.
            var contentBox = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Row star weights 1, 8, 1, 2, 2 and 2.8 sum to 16.8. On a height of 672, one unit is
            // 40, so the rows get 40, 320 (cover), 40 (title info), 80 (scroll text), 80 (buttons)
            // and 112 (volume). Row 0 stays empty as top spacing.
            contentBox.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            contentBox.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            contentBox.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            contentBox.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            contentBox.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            contentBox.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2.8, GridUnitType.Star) });

            contentBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            contentBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            contentBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            contentBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            contentBox.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            contentBox.Children.Add(AlbumCover, 1, 1);
            Grid.SetColumnSpan(AlbumCover, 3);
            contentBox.Children.Add(gr_titleInfo, 0, 2);
            Grid.SetColumnSpan(gr_titleInfo, 5);
            contentBox.Children.Add(btTextScroll, 0, 3);
            Grid.SetColumnSpan(btTextScroll, 5);
            contentBox.Children.Add(gr_sendCmd_button_row1_5Buttons, 0, 4);
            Grid.SetColumnSpan(gr_sendCmd_button_row1_5Buttons, 5);
            contentBox.Children.Add(gr_sendCmd_button_row0_volSlider, 0, 5);
            Grid.SetColumnSpan(gr_sendCmd_button_row0_volSlider, 5);

            Content = contentBox;


            BTVolSlider.ValueChanged += OnbtvolSliderValueChanged;
        }

        /// <summary>
        /// Setting Value to a different number raises ValueChanged, so an outside update also runs
        /// OnbtvolSliderValueChanged and queues a set-value command.
        /// </summary>
        public void btVolSliderUpdateValue(double value)
        {
            BTVolSlider.Value = value;
        }

        /// <summary>
        /// Handles both user drags and programmatic Value changes.
        /// </summary>
        public void OnbtvolSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Sets disableVolUpdate, then stores the truncated value, then queues
            // MMU_Volume_SetValue. The value must be stored before the command is queued.
            App._MMUInterface.disableVolUpdate = true;
            App._MMUInterface.setVolumeToValue = (sbyte)e.NewValue;

            App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_SetValue, true, false);
        }

        /// <summary>
        /// Writes track metadata to the labels and the scroll text, and starts a cover lookup only
        /// when album or artist differs from what the labels already show.
        /// </summary>
        public void updateBTData(string Artist, string Album, string Title)
        {
            // Example: ("", "", "Connecting") shows "Connecting" in the scroller and the
            // placeholder cover. Title changes alone never trigger a cover search.
            if (Album == "" && Artist == "") //Data update when Radio is switching status
            {
                setPlaceholderImage();
                btTextScrollContent.Text = Title;
                lab_deviceData_BTAlbumName.Text = "";
                lab_deviceData_BTTitleName.Text = "";
            }
            else
            {
                // Example: ("A", "B", "C") gives "A - B - C".
                btTextScrollContent.Text = Artist + " - " + Album + " - " + Title;
                // The labels are written before setAlbumCover because the search reads its album
                // and artist from the label texts, not from the arguments.
                if (Album != lab_deviceData_BTAlbumName.Text
                    || Artist != lab_deviceData_BTArtistName.Text)
                {
                    lab_deviceData_BTAlbumName.Text = Album;
                    lab_deviceData_BTArtistName.Text = Artist;
                    lab_deviceData_BTTitleName.Text = Title;
                    setAlbumCover();
                }
            }

            // Runs on both branches and so replaces the clears above: the title label always ends
            // up holding Title, and every label ends up holding its argument.
            lab_deviceData_BTAlbumName.Text = Album;
            lab_deviceData_BTArtistName.Text = Artist;
            lab_deviceData_BTTitleName.Text = Title;
        }

        /// <summary>
        /// Timer callback. Returning false makes Device.StartTimer call it once instead of
        /// repeating; each failed search schedules a new one, so retries recur every 200 ms for as
        /// long as the search keeps failing.
        /// </summary>
        bool retryCover()
        {
            setAlbumCover();
            return false;
        }

        /// <summary>
        /// Starts an async cover search for the current album and artist labels; the continuation
        /// handles failure, stale results and image loading.
        /// </summary>
        void setAlbumCover()
        {
            // The continuation may run off the main thread, so every change to the cover is posted
            // with Device.BeginInvokeOnMainThread.
            searchCover = CoverProcessor.searchArtist(null, lab_deviceData_BTAlbumName.Text, lab_deviceData_BTArtistName.Text).ContinueWith((result) =>
            {
                // A faulted or cancelled search shows the placeholder and schedules retryCover 200
                // ms later; the timer is started from the main thread.
                if (result.Status != TaskStatus.RanToCompletion)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Device.StartTimer(TimeSpan.FromMilliseconds(200), retryCover);
                    });
                    setPlaceholderImage();
                    return;
                }

                // Drops results whose album or artist no longer matches the labels, since a later
                // updateBTData has changed them and started its own search.
                if (result.Result.Album == lab_deviceData_BTAlbumName.Text && result.Result.Artist == lab_deviceData_BTArtistName.Text)
                {
                    //download image from url
                    Uri imageuri;
                    // If the URL is not absolute, TryCreate returns false and leaves imageuri
                    // null.
                    Uri.TryCreate(result.Result.imageURL, UriKind.Absolute, out imageuri);

                    // The image source is built on a worker task; a failure there falls back to
                    // the placeholder, and success is assigned on the main thread.
                    Task<ImageSource>.Factory.StartNew(() => ImageSource.FromUri(imageuri)).ContinueWith((imgResult) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (imgResult.Status != TaskStatus.RanToCompletion)
                            {
                                setPlaceholderImage();
                                return;
                            }

                            AlbumCover.Source = imgResult.Result;
                        });
                    });
                }
            });
        }

        /// <summary>
        /// Posts the placeholder only when the cover is not already a FileImageSource for
        /// placeholder.png. A URI-based cover fails this test and is replaced.
        /// </summary>
        void setPlaceholderImage()
        {
            //check if placholder is not already set
            if (!(AlbumCover.Source.GetType() == typeof(FileImageSource) && ((FileImageSource)AlbumCover.Source).File == "placeholder.png"))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlbumCover.Source = "placeholder.png";
                });
            }
        }

        /// <summary>
        /// Writes the two time strings and the slider position directly, without posting to the
        /// main thread, so callers must already be on it. Neither time string may be null, because
        /// ToString is called on both. The slider clamps sliderValue to 0..100.
        /// </summary>
        public void updateBTTrackData(string trackTime, string remainTime, double sliderValue, bool isPlaying, bool isPlayingPrev)
        {
            lab_deviceData_BTTrackPlayTime.Text = trackTime.ToString();
            lab_deviceData_BTTrackTotalTime.Text = remainTime.ToString();
            BTTrackSlider.Value = sliderValue;
        }

        /// <summary>
        /// Posts to the main thread and swaps between pause_high.png (playing) and play_high.png
        /// (not playing). The source is reassigned only when the file name differs.
        /// </summary>
        public void updateBTPlayState(bool isPlaying, bool isPlayingPrev)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (isPlaying == true)
                {
                    if (((FileImageSource)imgBtn_sendCMD_bt_Play.Source).File != "pause_high.png")
                    {
                        imgBtn_sendCMD_bt_Play.Source = "pause_high.png";
                    }
                }
                else
                {
                    if (((FileImageSource)imgBtn_sendCMD_bt_Play.Source).File != "play_high.png")
                    {
                        imgBtn_sendCMD_bt_Play.Source = "play_high.png";
                    }
                }
            });
        }

        /// <summary>
        /// Changes the icon only when the state differs from the previous one. Example: (true,
        /// false) shows speaker_mute_high.png, while (true, true) leaves the icon as it is.
        /// </summary>
        public void changeVolMuteIcon(bool deviceDataMuteActive, bool MuteActivePrev)
        {
            if (deviceDataMuteActive != MuteActivePrev)
            {
                if (deviceDataMuteActive == true)
                {
                    imgBtn_sendCMD_volMute.Source = "speaker_mute_high.png";
                }
                else
                {
                    imgBtn_sendCMD_volMute.Source = "speaker_high.png";
                }
            }
        }

        /// <summary>
        /// Same transition rule as changeVolMuteIcon: an active shuffle state that differs from the
        /// previous one shows shuffle_active_high.png.
        /// </summary>
        public void changeShuffleIcon(bool deviceDataShuffleActive, bool deviceDataShuffleActivePrevState)
        {
            if (deviceDataShuffleActive != deviceDataShuffleActivePrevState)
            {
                if (deviceDataShuffleActive == true)
                {
                    imgBtn_sendCMD_bt_Shuffle.Source = "shuffle_active_high.png";
                }
                else
                {
                    imgBtn_sendCMD_bt_Shuffle.Source = "shuffle_high.png";
                }
            }
        }

        /// <summary>
        /// Same transition rule for repeat: only a changed state swaps between
        /// repeat_active_high.png and repeat_high.png.
        /// </summary>
        public void changeRepeatIcon(bool deviceDataRepeatActive, bool deviceDataRepeatPrevState)
        {
            if (deviceDataRepeatActive != deviceDataRepeatPrevState)
            {
                if (deviceDataRepeatActive == true)
                {
                    imgBtn_sendCMD_bt_Repeat.Source = "repeat_active_high.png";
                }
                else
                {
                    imgBtn_sendCMD_bt_Repeat.Source = "repeat_high.png";
                }
            }
        }

        /// <summary>
        /// Restarts the text scroller that OnDisappearing stopped.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            btTextScroll.Enable = true;
        }
    }
}
