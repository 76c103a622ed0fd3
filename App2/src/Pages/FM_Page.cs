/*
 * Builds the FM radio tab in code: a framed panel with station-list buttons, the bound frequency
 * and RDS text, a read-only frequency slider, two tune buttons and a volume row with a mute image.
 * Displayed values come from an FMViewModel set as the BindingContext. Taps and volume moves
 * become commands queued on the static App._MMUInterface. Callers can swap the mute image through
 * changeVolMuteIcon, and the RDS scroller is switched on and off as the page appears and
 * disappears.
 */
using App2.ViewModels;
using System.Net.Http;
using System.Resources;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace App2.Pages
{
	public class FM_Page : ContentPage
	{
		/// <summary>
		/// Static, so every construction of this page replaces the one view model all code sees
		/// through FM_Page._FMViewModel.
		/// </summary>
		public static FMViewModel _FMViewModel;
		App currentApp;
		/// <summary>
		/// Horizontal scroller holding the station-name label, so text wider than the page can
		/// scroll.
		/// </summary>
		SlowScrollView RDSText;
		/// <summary>
		/// Range −30 to 10; moving it queues a set-volume command through
		/// OnFMvolSliderValueChanged.
		/// </summary>
		public SliderX fmVolSlider;
		/// <summary>
		/// Disabled, so it only shows the bound FrequencySliderValue on a 0–100 scale, placed
		/// between the 87.5 and 108 MHz end labels.
		/// </summary>
		public Slider fmFreqSlider;
		Label lab_deviceDataFMStationName;
		Label lab_deviceData_FMFrequency;
		public Image imgBtn_sendCMD_volMute;

		public FM_Page()
		{
			currentApp = (App)Application.Current;

			RDSText = new SlowScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = ScrollOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			// The initial −20 is replaced as soon as MasterVolume is bound below.
			fmVolSlider = new SliderX()
			{
				Minimum = -30,
				Maximum = 10,
				Value = -20,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HeightRequest = 50,
				Margin = new Thickness(0, 0, 30, 0),
			};
			fmFreqSlider = new Slider()
			{
				Minimum = 0,
				Maximum = 100,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				IsEnabled = false,
			};

			lab_deviceDataFMStationName = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("#cdcdcd"),
				FontSize = 32,
				FontFamily = Device.OnPlatform("Roboto-ThinItalic", "Roboto-ThinItalic.ttf#Roboto-ThinItalic", null),
			};

			lab_deviceData_FMFrequency = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Start,
				TextColor = Color.FromHex("#cdcdcd"),
				FontSize = 40,
				FontFamily = Device.OnPlatform("Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null),
			};

			imgBtn_sendCMD_volMute = new Image { Source = "speaker_high.png", HeightRequest = 32, WidthRequest = 32 };
			//viewModel
			_FMViewModel = new FMViewModel();
			// Every binding path below is resolved against this view model, so a renamed
			// view-model property leaves its control without a value.
			this.BindingContext = _FMViewModel;

			//data Bindings
			lab_deviceDataFMStationName.SetBinding(Label.TextProperty, new Binding("RDSText"));
			lab_deviceData_FMFrequency.SetBinding(Label.TextProperty, new Binding("FrequencyText"));
			// Slider.Value binds two-way by default in Xamarin.Forms, so both sliders can also
			// write back to the view model.
			fmFreqSlider.SetBinding(Slider.ValueProperty, new Binding("FrequencySliderValue"));
			fmVolSlider.SetBinding(Slider.ValueProperty, new Binding("MasterVolume"));

			RDSText.Content = lab_deviceDataFMStationName;
			RDSText.Speed = ScrollSpeedEnum.Fast;
			RDSText.Margin = new Thickness(20, 0, 20, 0);
			RDSText.HeightRequest = 40;

			BackgroundColor = Color.Transparent;
			Icon = "FM_icon_high.png";
			Title = "FM";

			var lab_Title = new Label
			{
				Text = "FM",
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.FromHex("#FFFFFF"),
				FontSize = 32,
				FontFamily = Device.OnPlatform("Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null),
			};

			var lab_left_FreqLimit = new Label { Text = "87.5 Mhz", TextColor = Color.FromHex("#FFFFFF"), HeightRequest = 20, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, FontSize = 12, FontFamily = Device.OnPlatform("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null), };
			var lab_right_FreqLimit = new Label { Text = "108 Mhz", TextColor = Color.FromHex("#FFFFFF"), HeightRequest = 20, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Center, FontSize = 12, FontFamily = Device.OnPlatform("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null), };

			var imgBtn_showStationList = new Image { Source = "showStationList.png", HeightRequest = 32, WidthRequest = 32 };
			// This button and the one below differ only in the flag passed to
			// switchToFMStationPage.
			imgBtn_showStationList.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					currentApp._TabPageHolder.switchToFMStationPage(false);
				})
			});

			var imgBtn_addItemToStationList = new Image { Source = "addToStationList.png", HeightRequest = 32, WidthRequest = 32 };
			imgBtn_addItemToStationList.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					currentApp._TabPageHolder.switchToFMStationPage(true);
				})
			});

			var imgBtn_FMtuneDown = new Image { Source = "prev_high.png", HeightRequest = 32, WidthRequest = 32 };
			imgBtn_FMtuneDown.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					// Tune down and tune up pass true, true, while mute and set-volume pass true,
					// false.
					App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_FM_tuneDown, true, true);
				})
			});

			var imgBtn_FMtuneUp = new Image { Source = "next_high" };
			imgBtn_FMtuneUp.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_FM_tuneUp, true, true);
				})
			});

			imgBtn_sendCMD_volMute.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(() =>
				{
					App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_Mute, true, false);
				})
			});

			// Four columns: 18-unit margin, 40-unit mute icon, a star column for the slider, and
			// an 18-unit margin.
			var layer_Buttons_SearchUpDown = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(18, GridUnitType.Absolute) },
					new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(18, GridUnitType.Absolute) },
				},
			};
			// Grid.Children.Add takes the column first, then the row.
			layer_Buttons_SearchUpDown.Children.Add(imgBtn_sendCMD_volMute, 1, 0);
			layer_Buttons_SearchUpDown.Children.Add(fmVolSlider, 2, 0);
			Grid.SetColumnSpan(fmVolSlider, 3);
			// Effect.Resolve looks the name up among effects the platform projects register; a
			// name nobody registered gives an effect that does nothing.
			fmVolSlider.Effects.Add(Effect.Resolve("CustomEffects.VolumeSliderEffect"));

			var layer_TotalMiddleFocus_Main = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) },
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
				}
			};
			// The two station-list buttons span both rows, while the title sits in the lower
			// 40-unit row between them.
			layer_TotalMiddleFocus_Main.Children.Add(imgBtn_addItemToStationList, 1, 0);
			Grid.SetRowSpan(imgBtn_addItemToStationList, 2);
			layer_TotalMiddleFocus_Main.Children.Add(lab_Title, 2, 1);
			layer_TotalMiddleFocus_Main.Children.Add(imgBtn_showStationList, 3, 0);
			Grid.SetRowSpan(imgBtn_showStationList, 2);

			var layer_FreqSliderPanel = new Grid
			{
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
					new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = 10 },
					new ColumnDefinition { Width = 60 },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = 50 },
					new ColumnDefinition { Width = 10 },
				}
			};
			// The slider starts in column 1 and spans the 60, star and 50 columns. The limit
			// labels in columns 1 and 3 of the next row therefore line up under its ends.
			layer_FreqSliderPanel.Children.Add(fmFreqSlider, 1, 1);
			Grid.SetColumnSpan(fmFreqSlider, 3);

			fmFreqSlider.Effects.Add(Effect.Resolve("CustomEffects.TrackSliderEffect"));
			layer_FreqSliderPanel.Children.Add(lab_left_FreqLimit, 1, 2);
			layer_FreqSliderPanel.Children.Add(lab_right_FreqLimit, 3, 2);

			var MainFM_Layout = new StackLayout
			{
				Spacing = 0,
				BackgroundColor = Color.Transparent,

				Children =
				{
					layer_TotalMiddleFocus_Main,
					new Label
					{
						HeightRequest = 20,
					},
					lab_deviceData_FMFrequency,
					RDSText,
					new Label
					{
						HeightRequest = 10,
					},
					layer_FreqSliderPanel,

				},
			};


			var FM_Layout = new Frame
			{
				OutlineColor = Color.FromHex("#0c568f"),
				BackgroundColor = Color.FromHex("#0c568f"),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Center,
				Padding = 0,
				Content = MainFM_Layout,
				HasShadow = false,
			};

			// Star weights 1, 10, 1, 2, 1 and 3 add up to 18. The framed panel therefore gets
			// 10/18 of the height, tune buttons 2/18 and the volume row 3/18, and each of the 5
			// columns gets a fifth of the width.
			var layer_VolSlider_FMGrid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
					new RowDefinition { Height = new GridLength(3, GridUnitType.Star) },
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },

				}
			};

			layer_VolSlider_FMGrid.Children.Add(FM_Layout, 1, 1);
			Grid.SetColumnSpan(FM_Layout, 3);

			//layer_VolTuneingBtns
			layer_VolSlider_FMGrid.Children.Add(imgBtn_FMtuneDown, 1, 3);
			layer_VolSlider_FMGrid.Children.Add(imgBtn_FMtuneUp, 3, 3);
			layer_VolSlider_FMGrid.Children.Add(layer_Buttons_SearchUpDown, 0, 5);
			Grid.SetColumnSpan(layer_Buttons_SearchUpDown, 5);

			Content = layer_VolSlider_FMGrid;

			// Subscribed last, so neither the −20 start value nor the first value set by the
			// binding sends a volume command.
			fmVolSlider.ValueChanged += OnFMvolSliderValueChanged;
		}




		/// <summary>
		/// Also runs when the view model changes MasterVolume through the binding, because
		/// ValueChanged fires on any change of Value. The sbyte cast drops the fraction toward
		/// zero: −12.7 becomes −12, and the −30 to 10 range always fits.
		/// </summary>
		public void OnFMvolSliderValueChanged(object sender, ValueChangedEventArgs e)
		{
			App._MMUInterface.disableVolUpdate = true;
			// The queue call carries no volume value, so the value is stored on the interface
			// before the command is queued.
			App._MMUInterface.setVolumeToValue = (sbyte)e.NewValue;
			App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_SetValue, true, false);
		}

		/// <summary>
		/// Only a change between the previous and current mute state touches the image. For
		/// example, (true, false) sets the mute icon, (false, true) restores the speaker icon, and
		/// equal arguments leave it unchanged.
		/// </summary>
		public void changeVolMuteIcon(bool deviceDataMuteActive, bool deviceDataMuteActivePrev)
		{
			if (deviceDataMuteActive != deviceDataMuteActivePrev)
			{
				if (deviceDataMuteActive) { imgBtn_sendCMD_volMute.Source = "speaker_mute_high.png"; }
				else                      { imgBtn_sendCMD_volMute.Source = "speaker_high.png"; }
			}
		}



		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// With the scroller's Enable tied to OnDisappearing here and OnAppearing below, it is
			// on only while the page is showing.
			RDSText.Enable = false;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			RDSText.Enable = true;
		}
	}
}
