/*
 * Shows twelve AM preset slots in a table and turns taps, swipes and deletes on them into commands
 * queued on the shared App._MMUInterface, setting its callAMStationNumber before each queued
 * command. The constructor builds the rows through initStationList and then queues a request for
 * the preset frequencies. drawStations, setActualPreset, releaseDeleteBtn and
 * releaseAMStatonScreen are public so other code can push results back in. Depending on
 * addStation, a tap either stores into that slot or recalls it and leaves the page, and
 * releaseAMStatonScreen handles the store reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace App2.Pages
{
    public class AMStationPage : ContentPage
    {
        private bool LongPressAvailable;
        private App currentApp = ((App)Xamarin.Forms.Application.Current);
        public bool addStation;
        public TableView table;
        private Label lab_title = new Label { Text = "PRESET AM STATIONS",
            HorizontalTextAlignment = TextAlignment.Center,
            TextColor = Color.FromHex("#cdcdcd"),
            FontSize = 32,
            FontFamily = Device.OnPlatform<string>(
               iOS: null,
               Android: "Roboto-Thin.ttf#Roboto-Thin",
               WinPhone: null)};

        private TapGestureRecognizer tapGestureRecognizer;
        /// <summary>
        /// The index in this list equals the slot's StationID, which CallActualStation and every
        /// loop rely on; it is filled only in initStationList.
        /// </summary>
        private List<PresetItemLayout> presetItems = new List<PresetItemLayout>(12);
        public AMStationPage()
        {
            if (addStation)
            {
                lab_title.Text = "SAVE AM STATION";
            }
            else {
                lab_title.Text = "PRESET AM STATIONS";
            }
            table = new TableView();
            table.Intent = TableIntent.Form;
            table.HorizontalOptions = LayoutOptions.Fill;
            LongPressAvailable = true;
            
            tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.NumberOfTapsRequired = 1;
            tapGestureRecognizer.Tapped += stationTabbed;
            table.BackgroundColor = Color.FromHex("#FFFFFF");
            Content = table;

            initStationList();
            // Queued only after initStationList has built the twelve rows that the frequencies are
            // drawn into.
            App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_GetPresentAMStationFrequencies, false, false);
        }

        /// <summary>
        /// Handles both the SingleTapUp event and the shared tap recognizer; sender must be a
        /// PresetItemLayout or the cast throws.
        /// </summary>
        private void stationTabbed(object sender, EventArgs e)
        {
            if (addStation)
            {
                PresetItemLayout presetItem = (PresetItemLayout)sender;
                // The slot index is narrowed to a byte, and 0 to 11 always fit.
                App._MMUInterface.callAMStationNumber = (byte)presetItem.StationID;
                App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_StoreAMPresetStation, true, false);
            }
            else {
                PresetItemLayout presetItem = (PresetItemLayout)sender;
                CallActualStation(presetItem.StationID);
            }
        }

        private void CallActualStation(int StationID)
        {
            // Only a slot marked valid is recalled, but the page is popped either way, so tapping
            // an empty slot just goes back.
            if (presetItems[StationID].isStationValid)
            {
                App._MMUInterface.callAMStationNumber = (byte)StationID;
                App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_CallAMPresetStation, true, true);
            }
            Navigation.PopAsync();
        }

        public void initStationList()
        {
            var listOfAMStations = new TableSection("AM STATION PRESETS");

            // Builds exactly twelve slots, 0 to 11, each wired to the delete, swipe and tap
            // handlers and also given the one shared tap recognizer.
            for (int i = 0; i < 12; i++)
            {
                var layout = new PresetItemLayout(false);
                layout.Margin = 0;
                layout.StationID = i;
                layout.Deleted += ParentView_Deleted;
                layout.DeleteBtnSwiped += ParentView_DeleteBtnSwiped;
                layout.SingleTapUp += stationTabbed;

                ViewCell c = new ViewCell();
                c.View = layout;
                listOfAMStations.Add(c);
                presetItems.Add(layout);
                presetItems[i].GestureRecognizers.Add(tapGestureRecognizer);
            }

            //table root
            table.Root = new TableRoot()
            {
                listOfAMStations
            };
        }

        /// <summary>
        /// Expects at least twelve frequencies in slot order, and fewer throws; names are 1-based,
        /// so slot 0 shows "Station 1".
        /// </summary>
        public void drawStations(List<int> frequencies)
        {
            for (int i = 0; i < 12; i++)
            {
                presetItems[i].Frequency = frequencies[i].ToString();
                presetItems[i].RDSName = "Station " + (i + 1);
            }
        }

        public void releaseDeleteBtn()
        {
            for (int i = 0; i < 12; i++)
            {
                // Setting the moving column width to 0 hides the row's swiped-out delete button.
                presetItems[i].movingCol.Width = 0;
            }
        }

        private void ParentView_DeleteBtnSwiped(object sender, EventArgs e)
        {
            PresetItemLayout presetItem = (PresetItemLayout)sender;

            // Closes every other row's delete button so only the swiped row keeps one open.
            for (int i = 0; i < 12; i++)
            {
                if (presetItems[i] != presetItem) {
                    presetItems[i].movingCol.Width = 0;
                }
            }
        }

        /// <summary>
        /// Highlights the slot whose index equals actualPreset and resets the rest to white; a
        /// value of 12 or more leaves all of them white.
        /// </summary>
        public void setActualPreset(byte actualPreset)
        {
            for (int i = 0; i < 12; i++)
            {
                if (i == actualPreset)
                {
                    presetItems[i].BackgroundColor = Color.FromHex("#c6daff");
                }
                else {
                    presetItems[i].BackgroundColor = Color.FromHex("#ffffff");
                }
            }
        }

        private void ParentView_Deleted(object sender, EventArgs e)
        {
            PresetItemLayout presetItem = (PresetItemLayout)sender;
            App._MMUInterface.callAMStationNumber = (byte)presetItem.StationID;
            App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_RemoveAMPresetStation, true, true);

        }

        public void releaseAMStatonScreen(bool isStored)
        {
            // Moves onto the main thread, since popping the page and showing an alert touch the
            // UI.
            Device.BeginInvokeOnMainThread(() =>
            {

                if (Navigation.NavigationStack.Contains(this))
                {
                    // True pops the page; false means the slot was not written and the user is
                    // asked whether to overwrite it.
                    if (isStored)
                    {
                        Navigation.PopAsync();
                        LongPressAvailable = true;
                    }
                    else {
                        DisplayAlert("overwrite station?", "Do you want to overwrite the station?", "Yes", "No")
                            .ContinueWith(action =>
                            {
                                if (action.Result)
                                {
                                    // Sets bit 4 (value 16) on the slot number left from the tap,
                                    // so slot 3 is sent as 19, then queues the store again.
                                    App._MMUInterface.callAMStationNumber |= (1 << 4);
                                    App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_StoreAMPresetStation, true, true);

                                }
                                // Re-enabled whether the user answers Yes or No.
                                LongPressAvailable = true;
                            });


                    }
                }
            });
        }

    }
}
