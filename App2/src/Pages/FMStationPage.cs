/*
 * Shows twelve FM preset slots in a table and uses each slot either to call a preset or to store
 * the current station into it, depending on addStation. The constructor builds the rows and then
 * queues requests for preset names and frequencies, which drawStations writes into the rows.
 * Further methods highlight the active preset, close swipe-revealed delete buttons, and finish a
 * store by closing the page or asking before an overwrite.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using App2.Helpers;
using System.Linq;

namespace App2.Pages
{
	public class FMStationPage : ContentPage
	{
		private Label lab_title = new Label {
			Text = "PRESET FM STATIONS",
			HorizontalTextAlignment = TextAlignment.Center,
			TextColor = Color.FromHex ("#cdcdcd"),
			FontSize = 32,
			FontFamily = Device.OnPlatform (null, "Roboto-Thin.ttf#Roboto-Thin", null),
		};
		private bool LongPressAvailable;
		/// <summary>
		/// Decides what a tap on a row does: true stores into that slot, false calls the slot's
		/// preset.
		/// </summary>
		public bool addStation;

		public TableView table;
		private TapGestureRecognizer tapGestureRecognizer;

		/// <summary>
		/// Filled by initStationList so that the list index equals each row's StationID, which lets
		/// other methods use presetItems[id].
		/// </summary>
		private List<PresetItemLayout> presetItems = new List<PresetItemLayout> (12);

		public FMStationPage ()
		{

			// The title reflects addStation as it stands when the constructor runs.
			if (addStation) {
				lab_title.Text = "SAVE FM STATION";
			} else {
				lab_title.Text = "PRESET FM STATIONS";
			}
				
			table = new TableView ();
			table.Intent = TableIntent.Menu;
			table.HorizontalOptions = LayoutOptions.Fill;

			LongPressAvailable = true;

			// A single recognizer is shared by all twelve rows; the tapped row arrives as sender.
			tapGestureRecognizer = new TapGestureRecognizer ();
			tapGestureRecognizer.NumberOfTapsRequired = 1;
			tapGestureRecognizer.Tapped += this.stationTabbed;

			table.BackgroundColor = Color.FromHex ("#FFFFFF");


			this.Content = table;

			initStationList ();




			// Queued after initStationList so the twelve rows already exist when drawStations
			// indexes them.
			App._MMUInterface.addItemToCommandOrder (MMMU_Command_t.MMU_GetPresentFMStationNames,false,false);
			App._MMUInterface.addItemToCommandOrder (MMMU_Command_t.MMU_GetPresentFMStationFrequencies,false,false);

		}

		private void stationTabbed(object sender, EventArgs e) {
			if (addStation) {
				PresetItemLayout presetItem = (PresetItemLayout)sender;
				App._MMUInterface.callFMStationNumber = (byte)presetItem.StationID;
				App._MMUInterface.addItemToCommandOrder (MMMU_Command_t.MMU_StoreFMPresetStation,true,false);
			} else {
				PresetItemLayout presetItem = (PresetItemLayout)sender;
				this.CallActualStation (presetItem.StationID);
			}
		}

		/// <summary>
		/// StationID must be 0–11. If the slot is not valid, no command is queued, but the page is
		/// still popped.
		/// </summary>
		private void CallActualStation (int StationID) {

			if (presetItems [StationID].isStationValid) {
				App._MMUInterface.callFMStationNumber = (byte)StationID;
				App._MMUInterface.addItemToCommandOrder (MMMU_Command_t.MMU_CallFMPresetStation, true, true);
			} 

			this.Navigation.PopAsync ();
		}

		public void initStationList ()
		{

			var listOfFMStations = new TableSection ("FM STATION PRESETS");

			for (int i = 0; i < 12; i++) {
				
				PresetItemLayout row = new PresetItemLayout (true);
				row.Margin = new Thickness (0);
				row.StationID = i;
				row.Deleted += ParentView_Deleted;
				row.DeleteBtnSwiped += ParentView_DeleteBtnSwiped;
				row.SingleTapUp += stationTabbed;
					
				var cell = new ViewCell {
					View = row
				};

				listOfFMStations.Add (cell);

				this.presetItems.Add (row);

				this.presetItems [i].GestureRecognizers.Add (tapGestureRecognizer);
			}

			table.Root = new TableRoot {
				listOfFMStations
			};
		}

		/// <summary>
		/// Updates rows only when both lists hold exactly 12 entries; any other count leaves the
		/// rows as they were.
		/// </summary>
		public void drawStations(List<string> Names, List<int> frequencies){
			if (Names.Count == frequencies.Count && Names.Count == 12) {
				for (int i = 0; i < 12; i++) {
					presetItems [i].Frequency = GUI_Utilities.calculateFrequency (frequencies [i]);
					presetItems [i].RDSName = Names [i].Trim ();
				}
			}
		}

		/// <summary>
		/// Highlights the row whose index matches and resets all others to white; a value of 12 or
		/// more, such as 255, leaves every row white.
		/// </summary>
		public void setActualPreset (byte actualPreset) {
			for (int i = 0; i < 12; i++) {
				if (i == actualPreset) {
					presetItems [i].BackgroundColor = Color.FromHex ("#c6daff");
				} else {
					presetItems [i].BackgroundColor = Color.FromHex ("#ffffff");
				}
			}
		}

		public void releaseDeleteBtn () {
			for (int i = 0; i < 12; i++) {
				presetItems [i].movingCol.Width = 0;
			}
		}

		/// <summary>
		/// Collapses the delete column of every other row, so only the row just swiped keeps its
		/// button open.
		/// </summary>
		void ParentView_DeleteBtnSwiped (object sender, EventArgs e)
		{
			PresetItemLayout presetItem = (PresetItemLayout)sender;

			for (int i = 0; i < 12; i++) {
				if (this.presetItems [i] != presetItem) {
					this.presetItems [i].movingCol.Width = 0;
				}
			}
		}

		void ParentView_Deleted (object sender, EventArgs e)
		{
			PresetItemLayout presetItem = (PresetItemLayout)sender;
			App._MMUInterface.callFMStationNumber = (byte)presetItem.StationID;
			App._MMUInterface.addItemToCommandOrder (MMMU_Command_t.MMU_RemoveFMPresetStation,true,false);
		}

		/// <summary>
		/// Runs on the main thread and does nothing if the page is no longer on the navigation
		/// stack.
		/// </summary>
		public void releaseFMStatonScreen(bool isStored) {
			Device.BeginInvokeOnMainThread(() => {
				if(this.Navigation.NavigationStack.Contains(this))
				{
					if (isStored) {
						this.Navigation.PopAsync ();
						LongPressAvailable = true;
					} else {
						DisplayAlert ("overwrite station?", "Do you want to overwrite the station?", "Yes" , "No").ContinueWith(action =>
							{
								if (action.Result) {
									// Sets bit 4 of the slot number before resending the store;
									// for example, slot 3 (0b0011) becomes 19 (0b10011).
									App._MMUInterface.callFMStationNumber|=(1<<4);
									App._MMUInterface.addItemToCommandOrder (MMMU_Command_t.MMU_StoreFMPresetStation,true,true);
								} 
								LongPressAvailable = true;
							});
					}

				}
			});
		}

	}
}
