/*
 * Builds an equalizer screen with sliders for bass, middle, high, fader and balance, plus a
 * loudness switch, all laid out in a blue frame centred on the page. Every control change is
 * pushed straight to the shared App._MMUInterface. Each slider handler takes the same three steps:
 * raise that setting's disable flag, store the new value as an sbyte, then queue the matching set
 * command. The loudness handler turns the switch state into a fixed value before queuing. Handlers
 * are attached only after every control has its starting values.
 */
using Xamarin.Forms;

namespace App2.Pages {
	public class EqualizerPage : ContentPage {

		/// <summary>
		/// Each setting is a public label plus control pair; the SliderX beside the label holds the
		/// setting's value, and its range is set in the constructor.
		/// </summary>
		public Label lab_Bass;
		public SliderX sld_Bass;

		public Label lab_Fader;
		public SliderX sld_Fader;

		public Label lab_Balance;
		public SliderX sld_Balance;

		public Label lab_Middle;
		public SliderX sld_Middle;

		public Label lab_High;
		public SliderX sld_High;

		/// <summary>
		/// Loudness uses an on/off Switch instead of a slider; OnLoudSwitchValueChanged turns its
		/// state into a numeric value.
		/// </summary>
		public Label lab_Loud;
		public Switch swt_Loud;

		private Label lab_title;


		public EqualizerPage () {

			Icon = "settings.png";
			BackgroundColor = Color.Transparent;

			// Device.OnPlatform takes its values in iOS, Android, Windows Phone order; the Android
			// form names the bundled font file, then '#' and the family, and null keeps the
			// default font.
			this.lab_title = new Label {
				Text = "EQUALIZER",
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.FromHex("#FFFFFF"),
				FontSize = 32,
				FontFamily = Device.OnPlatform ("Roboto-Thin", "Roboto-Thin.ttf#Roboto-Thin", null),
			};
			this.lab_Bass = new Label {
				Text = "Bass",
				TextColor = Color.FromHex("#FFFFFF"),
				HeightRequest = 20,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 12,
				FontFamily = Device.OnPlatform ("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null),
			};
			// Bass, Middle and High run from -15 to 15. Only the Bass slider gets a Margin, adding
			// 15 units above and below it inside its 50-unit row.
			this.sld_Bass = new SliderX () {
				Minimum = -15,
				Maximum = 15,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				IsEnabled = true,
				Margin = new Thickness(0,15,0,15),
			};

			this.lab_Fader = new Label {
				Text = "Fader",
				TextColor = Color.FromHex("#FFFFFF"),
				HeightRequest = 20,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 12,
				FontFamily = Device.OnPlatform ("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null),
			};
			// Fader and Balance have a wider range, -22 to 22, which still fits in the sbyte they
			// are cast to.
			this.sld_Fader = new SliderX () {
				Minimum = -22,
				Maximum = 22,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				IsEnabled = true,
			};

			this.lab_Balance = new Label {
				Text = "Balance",
				TextColor = Color.FromHex("#FFFFFF"),
				HeightRequest = 20,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 12,
				FontFamily = Device.OnPlatform ("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null),
			};
			this.sld_Balance = new SliderX () {
				Minimum = -22,
				Maximum = 22,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				IsEnabled = true,
			};

			this.lab_Middle = new Label {
				Text = "Middle",
				TextColor = Color.FromHex("#FFFFFF"),
				HeightRequest = 20,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 12,
				FontFamily = Device.OnPlatform ("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null),
			};
			this.sld_Middle = new SliderX () {
				Minimum = -15,
				Maximum = 15,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				IsEnabled = true,
			};

			this.lab_High = new Label {
				Text = "High",
				TextColor = Color.FromHex("#FFFFFF"),
				HeightRequest = 20,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 12,
				FontFamily = Device.OnPlatform ("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null),
			};
			this.sld_High = new SliderX () {
				Minimum = -15,
				Maximum = 15,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				IsEnabled = true,
			};

			this.lab_Loud = new Label {
				Text = "Loudness",
				TextColor = Color.FromHex("#FFFFFF"),
				HeightRequest = 20,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 12,
				FontFamily = Device.OnPlatform ("Roboto-Medium", "Roboto-Medium.ttf#Roboto-Medium", null),
			};
			// The switch starts off. Its Toggled handler is attached later, so this starting state
			// queues no loudness command.
			this.swt_Loud = new Switch () {
				Margin = new Thickness(0),
				IsToggled = false,
			};

			// The inner grid has nine rows: 25 + seven × 50 + 25 = 400 units tall, with the first
			// and last rows left empty as padding.
			Grid _grid = new Grid {
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

 			_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
			_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
			_grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });


			// Columns total 10 + 60 + 190 + 10 = 270 units; the outer two are blank margins,
			// labels go in column 1 and controls in column 2.
			_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });
			_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
			_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 190 });
			_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 10 });

			// The title sits in row 1 and spans columns 1 and 2. The rows below run Bass 2, Middle
			// 3, High 4, Loudness 5, Fader 6, Balance 7, so the on-screen order differs from the
			// order of the fields.
			_grid.Children.Add ( this.lab_title, 1, 1);
			Grid.SetColumnSpan(this.lab_title, 2);
			_grid.Children.Add( this.lab_Bass, 1, 2);
			_grid.Children.Add ( this.sld_Bass, 2, 2);
			// Effect.Resolve looks an effect up by its "group.name" string, and each control gets
			// its own resolved instance.
			this.sld_Bass.Effects.Add (Effect.Resolve ("CustomEffects.EQSliderEffect"));

			_grid.Children.Add ( this.lab_Middle, 1, 3);
			_grid.Children.Add ( this.sld_Middle, 2, 3);
			this.sld_Middle.Effects.Add (Effect.Resolve ("CustomEffects.EQSliderEffect"));

			_grid.Children.Add ( this.lab_High, 1, 4);
			_grid.Children.Add ( this.sld_High, 2, 4);
			this.sld_High.Effects.Add (Effect.Resolve ("CustomEffects.EQSliderEffect"));

			_grid.Children.Add (this.lab_Loud, 1, 5);
			_grid.Children.Add (this.swt_Loud, 2, 5);
			this.swt_Loud.Effects.Add (Effect.Resolve ("CustomEffects.SwitchEffect"));


			_grid.Children.Add ( this.lab_Fader, 1, 6);
			_grid.Children.Add ( this.sld_Fader, 2, 6);
			this.sld_Fader.Effects.Add (Effect.Resolve ("CustomEffects.EQSliderEffect"));

			_grid.Children.Add ( this.lab_Balance, 1, 7);
			_grid.Children.Add ( this.sld_Balance, 2, 7);
			this.sld_Balance.Effects.Add (Effect.Resolve ("CustomEffects.EQSliderEffect"));

			// The frame supplies the blue background behind the grid; zero padding keeps the
			// grid's 270 × 400 layout unchanged.
			var frame = new Frame {
				BackgroundColor = Color.FromHex("#1768a6"),
				OutlineColor = Color.FromHex ("#1768a6"),
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Center,
				Padding = 0,
				HasShadow = false,
				Content = _grid
			};

			// The page grid reserves 75 units at the top and a 420-unit row for the frame, and
			// leaves the rest to a star row. An Auto middle column between two star columns sizes
			// to the frame and centres it horizontally.
			var _pageGrid = new Grid {
				VerticalOptions = LayoutOptions.FillAndExpand,
			};
			_pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75) });
			_pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(420) });
			_pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			_pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			_pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0, GridUnitType.Auto) });
			_pageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			_pageGrid.Children.Add ( frame, 1, 1);

			// Build the page.
			this.Content = _pageGrid;




			// Subscribing only after all properties are set keeps the constructor from queuing any
			// device commands.
			this.sld_Bass.ValueChanged += OnBassSliderValueChanged;
			this.sld_Middle.ValueChanged += OnMiddleSliderValueChanged;
			this.sld_High.ValueChanged += OnHighSliderValueChanged;
			this.sld_Fader.ValueChanged += OnFaderSliderValueChanged;
			this.sld_Balance.ValueChanged += OnBalanceSliderValueChanged;

			this.swt_Loud.Toggled += OnLoudSwitchValueChanged;

		}



		/// <summary>
		/// NewValue is a double, and the sbyte cast truncates toward zero: 7.9 becomes 7 and -3.6
		/// becomes -3.
		/// </summary>
		public void OnBassSliderValueChanged(object sender, ValueChangedEventArgs e) {
			App._MMUInterface.disableBassUpdate = true;
			App._MMUInterface.deviceDataEQ_BASS = (sbyte)e.NewValue;
			App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_SetEQ_BASS,true,false);
		}
		public void OnMiddleSliderValueChanged(object sender, ValueChangedEventArgs e) {
			App._MMUInterface.disableMiddleUpdate = true;
			App._MMUInterface.deviceDataEQ_MIDDLE = (sbyte)e.NewValue;
			App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_SetEQ_MIDDLE,true,false);
		}
		public void OnHighSliderValueChanged(object sender, ValueChangedEventArgs e) {
			App._MMUInterface.disableHighUpdate = true;
			App._MMUInterface.deviceDataEQ_HIGH = (sbyte)e.NewValue;
			App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_SetEQ_HIGH,true,false);
		}
		/// <summary>
		/// Switch on stores 0 and switch off stores -10; the flag is raised and the command queued
		/// after the value is chosen.
		/// </summary>
		public void OnLoudSwitchValueChanged(object sender, ToggledEventArgs e) {
			if (e.Value) {
				App._MMUInterface.deviceDataEQ_LOUD = 0;
			} else {
				App._MMUInterface.deviceDataEQ_LOUD = -10;	
			}
			App._MMUInterface.disableLoudUpdate = true;
			App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_SetEQ_LOUD,true,false);
		}

		/// <summary>
		/// Fader and Balance both queue MMU_SetEQ_BALANCE_FADER, so a change to either one queues
		/// the same combined command after storing only its own value.
		/// </summary>
		public void OnFaderSliderValueChanged(object sender, ValueChangedEventArgs e) {
			App._MMUInterface.disableFaderUpdate = true;
			App._MMUInterface.deviceDataEQ_FADER = (sbyte)e.NewValue;
			App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_SetEQ_BALANCE_FADER,true,false);
		}
		public void OnBalanceSliderValueChanged(object sender, ValueChangedEventArgs e) {
			App._MMUInterface.disableBalanceUpdate = true;
			App._MMUInterface.deviceDataEQ_BALANCE = (sbyte)e.NewValue;
			App._MMUInterface.addItemToCommandOrder(MMMU_Command_t.MMU_SetEQ_BALANCE_FADER,true,false);
		}
	}
}
