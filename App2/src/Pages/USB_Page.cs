/*
 * Builds a Xamarin.Forms page that shows and controls MP3 playback from a USB source. The page has
 * an album cover, a read-only progress slider with two time labels, a scrolling info line, repeat,
 * previous, play, next and shuffle buttons, and a mute button with a volume slider. Taps and
 * volume changes never act directly: each queues a command on App._MMUInterface through
 * addItemToCommandOrder, sometimes after first setting flags or values on that interface. In the
 * other direction, the public update and change*Icon methods take device state and rewrite labels,
 * sliders and icon sources. When artist or album changes, the cover is looked up through
 * CoverProcessor.searchArtist, and image changes are posted to the main thread.
 */
using App2.Pages;
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace App2.Pages
{


    /// <summary>
    /// Controls are kept as public fields, so code holding the page can read or set them directly
    /// as well as going through the update methods further down.
    /// </summary>
    public class USB_Page : ContentPage
    {
        //Task to wait for internet response containing cover url
        private Task searchCover;

        //Image to replace loading USB album cover with until it is loaded
        private ImageSource placeholder = ImageSource.FromResource("placeholder.png");

        public string tempTitleName = "";
        public string atmTitleName = "";
        //Album cover image
        public CachedImage AlbumCover = new CachedImage {
            Source = "placeholder.png",
        };
        //Standard label used for reporting info so the user and line scrolling.
        public Label mp3TextScrollContent;
        //Scroll viewer to contain the scrolling User Reportg informattion scr and scroll it if its too long
        SlowScrollView mp3TextScroll;
        //MP3 Artist Scroll Viewer and scroll if too long.
        SlowScrollView artistScroll;
        //MP3 Album Scroller and Scroll if too long.
        SlowScrollView albumScroll;
        //MP3 Track Title Name Scroller and scroll if too long.
        SlowScrollView titleScroll;
        //Grid for MP3 items
        public Grid mp3Grid;

        //Bluebox to contain MP3 Track information: Title, Album and Artist, with Icon.       
        public StackLayout bluebox;
        public Grid blueboxMp3TrackInfoGrid;
        //Ads spacing with controls
        public Label spacer15;
        public Label spacer5;
        //Artist/Album Title labels
        public Label lab_deviceData_MP3ArtistName;
        /// <summary>
        /// The Text of the album and artist labels doubles as the current track key. updateMP3Data
        /// compares new input against it to decide whether to fetch a cover, and setAlbumCover
        /// reads it both to build the query and to drop answers that arrive after the track has
        /// changed.
        /// </summary>
        public Label lab_deviceData_MP3AlbumName;

        //Track Title Label
        public Label lab_deviceData_MP3TitleName;


        //Slider to Control Progress of Track - For visual purposes only, used to update Track progression and nothing more. 
        public Slider mp3TrackSlider;
        //Label to contain total track time
        public Label lab_deviceData_MP3TrackTotalTime;
        //label to contain track progression time elapsed
        public Label lab_deviceData_MP3TrackPlayTime;
        //Slider for volume control
        public SliderX mp3VolSlider;

        //MP3 Control Buttons
        public Image imgBtn_sendCMD_MP3_Play;


        /// <summary>
        /// These images act as buttons through TapGestureRecognizers added in the constructor. The
        /// change*Icon methods swap their Source to show on/off state.
        /// </summary>
        public Image imgBtn_sendCMD_volMute;

        public Image imgBtn_sendCMD_MP3_Shuffle;


        public Image imgBtn_sendCMD_MP3_Repeat;
        //Create the layout of this page
        public USB_Page()
        {
            //Set Icon
            Icon = "Mp3_icon_high.png";
            //set page title
            Title = "USB";

            //Set scrolling information portion of page. 
            mp3TextScrollContent = new Label
            { 
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex("#1768a6"),
                FontSize = 32,
                FontFamily = Device.OnPlatform("Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null),
            };
            // This scroller holds mp3TextScrollContent and is the one placed in the page layout,
            // in row 3 of the main grid. Its Enable flag is switched on in OnAppearing and off in
            // OnDisappearing, so it only runs while the page is shown.
            mp3TextScroll = new SlowScrollView
            {
                Content = mp3TextScrollContent,
                Speed = ScrollSpeedEnum.Fast,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Horizontal,
                Margin = new Thickness(20,0,20,0)
            };
            artistScroll = new SlowScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Horizontal,
            };
            albumScroll = new SlowScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Horizontal,
            };
            titleScroll = new SlowScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = ScrollOrientation.Horizontal,
            };

            

            
            //Create the MP3 grid.
            mp3Grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            

            BackgroundColor = Color.Transparent;

            bluebox = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Spacing = 0,
            };

            blueboxMp3TrackInfoGrid = new Grid
            {
            };
            spacer15 = new Label
            {
                HeightRequest = 15,
            };
            spacer5 = new Label
            {
                HeightRequest = 5,
            };
            // Device.OnPlatform picks the iOS font name, then the Android asset path in
            // "file#family" form, then null for Windows Phone. The alignment, colour and font
            // chosen here are partly replaced further down, where this label is centred and
            // switched to Roboto-Regular.
            lab_deviceData_MP3ArtistName = new Label
            {
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex("#1768a6"),
                FontSize = 32,
                FontFamily = Device.OnPlatform("Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null),
            };

            lab_deviceData_MP3AlbumName = new Label
            {
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex("#1768a6"),
                FontSize = 32,
                FontFamily = Device.OnPlatform("Roboto-Regular", "Roboto-Regular.ttf#Roboto-Regular", null),
            };
            //Title name Label (title of track)
            lab_deviceData_MP3TitleName = new Label
            {
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = Color.FromHex("#1768a6"),
                FontSize = 32,
                FontFamily = Device.OnPlatform("Roboto-ThinItalic", "Roboto-ThinItalic.ttf#Roboto-ThinItalic", null),
            };

            //MP3 Track Slider (Shows track progression)
            mp3TrackSlider = new Slider
            {
                Minimum = 0.0,
                Maximum = 100.0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsEnabled = false,
                };
            //Label shows total track time
            lab_deviceData_MP3TrackTotalTime = new Label
            {                        
                TextColor = Color.FromHex("#FFFFFF"),
                HeightRequest = 20,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                FontFamily = Device.OnPlatform("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null),

            };

            //Label shows track time elapsed
            lab_deviceData_MP3TrackPlayTime = new Label
            {
                            TextColor = Color.FromHex("#FFFFFF"),
                HeightRequest = 20,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                FontFamily = Device.OnPlatform("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null),

            };

            //slider for volume
            mp3VolSlider = new SliderX
            {
                Minimum = -30,
                Maximum = 10,
                Value = 10,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 50
            };

           

            //MP3 play button
            imgBtn_sendCMD_MP3_Play = new Image
            {
                Source = "play_high.png"
            };

            //Mute button
            imgBtn_sendCMD_volMute = new Image
            {
                Source = "speaker_high.png",
                HeightRequest = 32,
                WidthRequest = 32
            };

            //MP3 Shuffle Button
            imgBtn_sendCMD_MP3_Shuffle = new Image
            {
                Source = "shuffle_high.png",
            };

            //MP3 Repeat Button
            imgBtn_sendCMD_MP3_Repeat = new Image
            {
                Source = "repeat_high.png",
            };


            // Only iOS gets a 30-unit right margin on the volume slider; other platforms leave the
            // slider flush in its grid cell.
            if(Device.OS == TargetPlatform.iOS)
            {
                mp3VolSlider.Margin = new Thickness(0, 0, 30, 0);
            }

            //USB text label
            Label lab_USB = new Label
            {
                Text = "USB",
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#cdcdcd"),
                FontSize = 32,
                FontFamily = Device.OnPlatform("Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null),
            };

            //Prev track button
            Image imgBtn_cmd_Prev = new Image
            {
                Source = "prev_high",
                HeightRequest = 32,
                WidthRequest = 32
                
            };

            // Previous and next pass true for both flags, while play/pause, mute and the volume
            // setter pass false as the second. What the flags change is decided inside
            // addItemToCommandOrder.
            imgBtn_cmd_Prev.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_MP3_prev, true, true); })
            });

            //Next track button

            Image imgBtn_cmd_Next = new Image
            {
                Source = "next_high"
            };
            imgBtn_cmd_Next.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_MP3_next, true, true); })
            });

            //Play/pause button
            imgBtn_sendCMD_MP3_Play.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    // Which command is sent depends on the interface's mp3IsPlaying flag, not on
                    // the icon. The play/pause icon itself only changes when updateMP3TrackData
                    // reports a new playing state.
                    if (App._MMUInterface.mp3IsPlaying)
                    {
                        App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_MP3_Pause, true, false);
                    }
                    else
                    {
                        App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_MP3_Play, true, false);
                    }
                })
            });
            //Repeat button
            imgBtn_sendCMD_MP3_Repeat.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    if (App._MMUInterface.deviceDataMp3RepeatActive)
                    {//Repeat is on so turn off.
                        // The flag is raised before the command is queued. The icon shows the
                        // requested state straight away, without waiting for the device, and the
                        // box's own state shows again once it has answered.
                        App._MMUInterface.disableMP3RepeatUpdate = true;
                        // Setting the local flag to the requested value means a second quick tap
                        // reads the new state and toggles back. For example, on, then tap, gives
                        // off, and a tap again gives on, even before the device has replied.
                        App._MMUInterface.deviceDataMp3RepeatActive = false;
                        // Passing opposite values as current and previous state forces
                        // changeRepeatIcon past its change check, so the icon is always swapped
                        // here.
                        changeRepeatIcon(false, true);
                        // The command is queued last, after the flag, the local state and the icon
                        // have all been updated.
                        App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_MP3_repeat_off, true, true);
                    }
                    else
                    {
                        App._MMUInterface.disableMP3RepeatUpdate = true;
                        App._MMUInterface.deviceDataMp3RepeatActive = true;
                        changeRepeatIcon(true, false);
                        App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_MP3_repeat_on, true, true);
                    }
                })
            });
            //Shuffle button
            imgBtn_sendCMD_MP3_Shuffle.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // This follows the same pattern as repeat: raise the flag, flip the local
                    // state, force the icon, then queue the on or off command.
                    if (App._MMUInterface.deviceDataMp3ShuffleActive)
                    {//Shuffle is on so turn off.
                        // As with repeat, the flag is raised first, and the shuffle icon shows the
                        // requested state at once.
                        App._MMUInterface.disableMP3ShuffleUpdate = true;
                        App._MMUInterface.deviceDataMp3ShuffleActive = false;
                        changeShuffleIcon(false, true);
                        App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_MP3_shuffle_off, true, true);
                    }
                    else
                    {
                        App._MMUInterface.disableMP3ShuffleUpdate = true;
                        App._MMUInterface.deviceDataMp3ShuffleActive = true;
                        // The arguments true and false make changeShuffleIcon see a change, so it
                        // sets the active icon.
                        changeShuffleIcon(true , false);
                        App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_MP3_shuffle_on, true, true);
                    }
                })
            });

            // Mute only queues the command. The speaker icon is changed later through
            // changeVolMuteIcon when the mute state is reported.
            imgBtn_sendCMD_volMute.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_Mute, true, false); })
            });

            //Volumeslider
            mp3VolSlider.ValueChanged += OnMp3volSliderValueChanged;

            // The cover is requested at 200 units high on Android and 240 units everywhere else.
            // The request is bounded by the grid row it sits in.
            if (Device.OS == TargetPlatform.Android)
            {
                AlbumCover.HeightRequest = 200;
            }
            else
            {
                AlbumCover.HeightRequest = 240;
            }
            

            // This is the progress block. Row 0 is 10 units high and holds the slider across all
            // three columns. Row 1 is 20 units high and puts the elapsed time in the left 60-unit
            // column and the other time in the right 60-unit column.
            Grid mp3BtmButtonsGrid1 = new Grid
            {
                Margin = new Thickness(20,0,20,0)
            };
               
            mp3BtmButtonsGrid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            mp3BtmButtonsGrid1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            mp3BtmButtonsGrid1.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            mp3BtmButtonsGrid1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mp3BtmButtonsGrid1.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            // These colours replace the white set when the two time labels were created.
            lab_deviceData_MP3TrackPlayTime.TextColor = Color.FromHex("#cdcdcd");
            lab_deviceData_MP3TrackTotalTime.TextColor = Color.FromHex("#cdcdcd");
            // The effect is resolved by its "group.name" string from the effects the platform
            // projects export. The same applies to VolumeSliderEffect below.
            mp3TrackSlider.Effects.Add(Effect.Resolve("CustomEffects.BlueSliderEffect"));
            mp3BtmButtonsGrid1.Children.Add(mp3TrackSlider, 0, 0);
            Grid.SetColumnSpan(mp3TrackSlider, 3);
            mp3BtmButtonsGrid1.Children.Add(lab_deviceData_MP3TrackPlayTime, 0, 1);
            mp3BtmButtonsGrid1.Children.Add(lab_deviceData_MP3TrackTotalTime, 2, 1);

            // Five equal star columns in one 50-unit row hold, in order from left to right,
            // repeat, previous, play/pause, next and shuffle.
            Grid mp3TrackCtrlBtns = new Grid();
            mp3TrackCtrlBtns.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            mp3TrackCtrlBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mp3TrackCtrlBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mp3TrackCtrlBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mp3TrackCtrlBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mp3TrackCtrlBtns.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mp3TrackCtrlBtns.Children.Add(imgBtn_sendCMD_MP3_Repeat, 0, 0);
            mp3TrackCtrlBtns.Children.Add(imgBtn_cmd_Prev, 1, 0);
            mp3TrackCtrlBtns.Children.Add(imgBtn_sendCMD_MP3_Play, 2, 0);
            mp3TrackCtrlBtns.Children.Add(imgBtn_cmd_Next, 3, 0);
            mp3TrackCtrlBtns.Children.Add(imgBtn_sendCMD_MP3_Shuffle, 4, 0);

            // This is the volume row. An 18-unit gutter comes first, then the 40-unit mute icon,
            // then the star column where the slider starts. The slider's span carries it to the
            // right edge.
            Grid mp3BtmButtonsGrid2 = new Grid();
            mp3BtmButtonsGrid2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            mp3BtmButtonsGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = 18 });
            mp3BtmButtonsGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            mp3BtmButtonsGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mp3BtmButtonsGrid2.ColumnDefinitions.Add(new ColumnDefinition { Width = 18 });
         
            mp3BtmButtonsGrid2.Children.Add(imgBtn_sendCMD_volMute, 1, 0);
            mp3BtmButtonsGrid2.Children.Add(mp3VolSlider, 2, 0);
            mp3VolSlider.Effects.Add(Effect.Resolve("CustomEffects.VolumeSliderEffect"));
            Grid.SetColumnSpan(mp3VolSlider, 3);


            // These settings replace those given when the artist label was created: it is centred
            // and uses Roboto-Regular instead of Roboto-Thin.
            lab_deviceData_MP3ArtistName.HorizontalTextAlignment = TextAlignment.Center;
            lab_deviceData_MP3ArtistName.HorizontalOptions = LayoutOptions.Center;
            lab_deviceData_MP3ArtistName.TextColor = Color.FromHex("#1768a6");
            lab_deviceData_MP3ArtistName.FontFamily = Device.OnPlatform("Roboto-Regular", "Roboto-Regular.ttf#Roboto-Regular", null);

            //Main grid of the page.
            Grid mainGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The star weights 1, 8, 1, 2, 2 and 2.8 add up to 16.8. On a 672-unit-high page one
            // share is 40, so the rows are 40 (empty top), 320 (cover), 40 (progress), 80 (info
            // scroller), 80 (buttons) and 112 (volume).
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2.8, GridUnitType.Star) });

            // Five equal columns. The cover spans the middle three, leaving one fifth of the width
            // empty on each side. Every other block spans all five.
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The cover is placed in row 1, column 1. The next line widens it over columns 1 to 3.
            mainGrid.Children.Add(AlbumCover, 1, 1);
            Grid.SetColumnSpan(AlbumCover, 3);

            //Add the track information and positional slider.
            mainGrid.Children.Add(mp3BtmButtonsGrid1, 0, 2);
            Grid.SetColumnSpan(mp3BtmButtonsGrid1, 5);
            //Add the info scroller
            mainGrid.Children.Add(mp3TextScroll, 0, 3);
            Grid.SetColumnSpan(mp3TextScroll, 5);

            //Add the Control button Grid.
            mainGrid.Children.Add(mp3TrackCtrlBtns, 0, 4);
            Grid.SetColumnSpan(mp3TrackCtrlBtns, 5);

            //Add the volume Grid.
            mainGrid.Children.Add(mp3BtmButtonsGrid2, 0, 5);
            Grid.SetColumnSpan(mp3BtmButtonsGrid2, 5);

            //Add this to the page
            Content = mainGrid;

        }
        /// <summary>
        /// This writes the slider directly. If the assignment raises ValueChanged,
        /// OnMp3volSliderValueChanged runs and queues a set-volume command just as a drag would.
        /// </summary>
        public void mp3VolSliderUpdateValue(double value)
        {
            mp3VolSlider.Value = value;
        }
        /// <summary>
        /// On every slider change, this raises disableVolUpdate, stores the new level on the
        /// interface, and only then queues MMU_Volume_SetValue.
        /// </summary>
        public void OnMp3volSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            App._MMUInterface.disableVolUpdate = true;
            // The cast truncates toward zero, so -12.7 becomes -12. The slider's range of -30 to
            // 10 fits inside sbyte's -128 to 127.
            App._MMUInterface.setVolumeToValue = (sbyte)e.NewValue;
            App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_SetValue, true, false);
        }

        //Update MP3 data with given inputs
        public void updateMP3Data(string Artist, string Album, string Title)
        {
            //No artist and album: show the title only and the placeholder cover
            if  ( Album == "" && Artist == "" )
            {
                // Only empty strings take this branch. A null artist and album go to the else
                // branch, where string concatenation treats null as empty, giving " -  - Title".
                setPlaceholderImage();
                mp3TextScrollContent.Text = Title;
                lab_deviceData_MP3AlbumName.Text = "";
                lab_deviceData_MP3TitleName.Text = "";
            } else
            {
                // Example: "Band", "Record", "Song" scrolls as "Band - Record - Song".
                //Update scroll data
                mp3TextScrollContent.Text = Artist + " - " + Album + " - " + Title;
                
                //Check if there is different artist name or album name compared to previous
                if (Album != lab_deviceData_MP3AlbumName.Text || Artist != lab_deviceData_MP3ArtistName.Text)
                {
                    //Update
                    lab_deviceData_MP3AlbumName.Text = Album;
                    // The labels are written before setAlbumCover runs, because it reads them for
                    // the query and for the stale-result check. Only an artist or album change
                    // triggers a fetch. For example, "Band", "Record", "Song1" followed by "Band",
                    // "Record", "Song2" keeps the same cover.
                    lab_deviceData_MP3ArtistName.Text = Artist;
                    lab_deviceData_MP3TitleName.Text = Title;
                    //get new album cover
                    setAlbumCover();
                }
            }


            // Whichever branch ran, all three labels end up holding the given values. So after an
            // empty-artist call both labels read "", and the next call with real names counts as a
            // change and fetches a cover.
            lab_deviceData_MP3AlbumName.Text = Album;
            lab_deviceData_MP3ArtistName.Text = Artist;
            lab_deviceData_MP3TitleName.Text = Title;
        }

        /// <summary>
        /// This timer callback repeats the lookup once. If that lookup fails too, setAlbumCover
        /// schedules a new one-shot 200 ms timer, so retries continue for as long as lookups keep
        /// failing.
        /// </summary>
        bool retryCoverUSB()
        {
            setAlbumCover();
            return false; // false stops the timer
        }


        void setAlbumCover()
        {
            // The lookup passes null as its first argument, then the album and the artist taken
            // from the labels. The returned continuation is kept in searchCover.
            searchCover = CoverProcessor.searchArtist(null, lab_deviceData_MP3AlbumName.Text, lab_deviceData_MP3ArtistName.Text).ContinueWith((result) =>
            {
                // A faulted or cancelled lookup starts the retry timer on the main thread and
                // shows the placeholder until a later attempt succeeds.
                if (result.Status != TaskStatus.RanToCompletion)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        Device.StartTimer(TimeSpan.FromMilliseconds(200), retryCoverUSB);
                    });
                    
                    //Fallback cover it it fails
                    setPlaceholderImage();
                    return;
                }
                //Check whether we've already passed the request for another fetch
                if (result.Result.Album == lab_deviceData_MP3AlbumName.Text && result.Result.Artist == lab_deviceData_MP3ArtistName.Text)
                {
                    //Request succeeded
                    Uri urlResult;
                    Uri.TryCreate(result.Result.imageURL, UriKind.Absolute, out urlResult);
                    // The image source is built on a background task and applied on the main
                    // thread. If building it threw, the task is faulted and the placeholder is
                    // shown instead.
                    Task<ImageSource>.Factory.StartNew(() => {

                        return ImageSource.FromUri(urlResult);

                    }).ContinueWith((imgResult) =>
                    {
                        Device.BeginInvokeOnMainThread(() => {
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
        /// A plain string assigned to the cover's Source becomes a FileImageSource. The check
        /// therefore recognises the placeholder set this way and skips posting an identical
        /// assignment.
        /// </summary>
        private void setPlaceholderImage()
        {
            //Checking against placeholder prevents constantly makes it flash - the same place
            if (AlbumCover.Source.GetType() != typeof(FileImageSource) || (((FileImageSource)AlbumCover.Source).File != "placeholder.png"))
            {
                // The assignment is posted to the main thread because this method is also called
                // from task continuations.
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlbumCover.Source = "placeholder.png";
                });
            }
        }

        //Update MP3 Track data with given inputs
        public void updateMP3TrackData(String trackTime, String remainTime, Double sliderValue, Boolean isPlaying, bool isPlayingPrev)
        {
            // The slider is a plain Slider over 0 to 100, so a sliderValue outside that range is
            // clamped; for example, 130 shows as 100. The remainTime text goes into the right-hand
            // time label.
            lab_deviceData_MP3TrackPlayTime.Text = trackTime.ToString();
            lab_deviceData_MP3TrackTotalTime.Text = remainTime.ToString();
            mp3TrackSlider.Value = sliderValue;

            // The caller supplies both the current and the previous playing state, and the icon is
            // touched only when they differ. For example, true and false shows pause, while true
            // and true leaves the icon unchanged.
            if (isPlaying != isPlayingPrev)
            {
                if (isPlaying)
                {
                    imgBtn_sendCMD_MP3_Play.Source = "pause_high.png";
                }
                else
                {
                    imgBtn_sendCMD_MP3_Play.Source = "play_high.png";
                }
            }
        }



        /// <summary>
        /// This shows the muted speaker or the normal speaker, but only when the reported state
        /// differs from the previous one passed in, so repeated identical reports cause no Source
        /// churn.
        /// </summary>
        public void changeVolMuteIcon(bool deviceDataMuteActive, bool deviceDataMuteActivePrevState)
        {
            if (deviceDataMuteActive != deviceDataMuteActivePrevState)
            {

                if (deviceDataMuteActive)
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
        /// This uses the same change check as the mute icon. The shuffle tap handler passes
        /// opposite values to force the swap.
        /// </summary>
        public void changeShuffleIcon(bool deviceDataShuffleActive, bool deviceDataShuffleActivePrevState)
        {
            if (deviceDataShuffleActive != deviceDataShuffleActivePrevState)
            {

                if (deviceDataShuffleActive)
                {
                    imgBtn_sendCMD_MP3_Shuffle.Source = "shuffle_active_high.png";
                }
                else
                {
                    imgBtn_sendCMD_MP3_Shuffle.Source = "shuffle_high.png";
                }
            }
        }


        /// <summary>
        /// This uses the same change check again. The repeat tap handler calls it with (false,
        /// true) or (true, false), so its icon always flips immediately.
        /// </summary>
        public void changeRepeatIcon(bool deviceDataRepeatActive, bool deviceDataRepeatPrevState)
        {
            if (deviceDataRepeatActive != deviceDataRepeatPrevState)
            {

                if (deviceDataRepeatActive)
                {
                    imgBtn_sendCMD_MP3_Repeat.Source = "repeat_active_high.png";
                }
                else
                {
                    imgBtn_sendCMD_MP3_Repeat.Source = "repeat_high.png";
                }

            }
        }

        /// <summary>
        /// This replaces only the title label's text and leaves the artist, the album and the info
        /// scroller as they are.
        /// </summary>
        public void timer2scroll_Tick(string title)
        {
            lab_deviceData_MP3TitleName.Text = title;
        }
        /// <summary>
        /// Scrolling of the info line starts when the page appears, after the base handler has run.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            mp3TextScroll.Enable = true;
        }
        /// <summary>
        /// Scrolling of the info line stops while the page is hidden. OnAppearing turns it back on.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            mp3TextScroll.Enable = false;
        }

    }
}
