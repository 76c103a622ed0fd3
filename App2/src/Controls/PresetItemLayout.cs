/*
 * Builds a preset row as a three-column grid whose last column opens to show the delete button
 * when a swipe is reported and closes again when the button is pressed. Taps and swipes come in
 * through the two On methods, which raise the matching events. The Frequency setter keeps
 * isStationValid and the shown frequency text in step with each other.
 */
using System;
using Xamarin.Forms;

namespace App2
{
    /// <summary>
    /// One preset row: station name, frequency with its unit and a delete button in movingCol,
    /// which stays 0 wide until the row is swiped. A Frequency of "0" marks an empty slot.
    /// </summary>
    public class PresetItemLayout : Grid
    {
        public event EventHandler SingleTapUp;
        public event EventHandler DeleteBtnSwiped;
        public event EventHandler Deleted;

        public int StationID;
        /// <summary>
        /// Follows the last Frequency set: false only for "0", and true for anything else,
        /// including null or an empty string.
        /// </summary>
        public bool isStationValid;
        public ColumnDefinition movingCol;

        private Label lab_RDSName;
        private Label lab_Frequency;
        private Button btn_Delete;
        private string unit;
        private string _Frequency = "0";

        public PresetItemLayout(bool isFM)
        {
            unit = isFM ? " MHz" : " kHz";
            HeightRequest = 50;
            // The name takes the remaining width, the frequency a fixed 120, and movingCol stays
            // at 0 until OnDeleteBtnSwiped sets it to 80.
            movingCol = new ColumnDefinition { Width = 0 };
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = 120 });
            ColumnDefinitions.Add(movingCol);

            lab_RDSName = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.FromHex("#1768a6"),
                FontSize = 20,
                Margin = new Thickness(20, 0, 0, 0),
            };
            lab_Frequency = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.FromHex("#1768a6"),
                FontSize = 20,
                Margin = new Thickness(0, 0, 20, 0),
            };
            btn_Delete = new Button
            {
                Text = "Delete",
                TextColor = Color.FromHex("#FFFFFF"),
                BackgroundColor = Color.FromHex("#c0392b"),
            };
            // Deleted is raised before the column closes, so handlers still see the button
            // showing; the column closes even when no handler is attached.
            btn_Delete.Clicked += (sender, e) =>
            {
                Deleted?.Invoke(this, e);
                movingCol.Width = 0;
            };

            Children.Add(lab_RDSName, 0, 0);
            Children.Add(lab_Frequency, 1, 0);
            Children.Add(btn_Delete, 2, 0);
        }

        public string Frequency
        {
            get { return _Frequency; }
            set
            {
                _Frequency = value;
                isStationValid = value != "0";
                // Example: on an FM row "98.5" shows as "98.5 MHz", while "0" shows nothing. The
                // unit was fixed in the constructor.
                lab_Frequency.Text = isStationValid ? value + unit : "";
            }
        }

        public string RDSName
        {
            get { return lab_RDSName.Text; }
            set { lab_RDSName.Text = value; }
        }

        public void OnSingleTapUp(EventArgs e)
        {
            SingleTapUp?.Invoke(this, e);
        }

        public void OnDeleteBtnSwiped(EventArgs e)
        {
            // The column opens before DeleteBtnSwiped is raised, so handlers see the button
            // already showing; calling this again leaves the width at 80.
            movingCol.Width = 80;
            DeleteBtnSwiped?.Invoke(this, e);
        }
    }
}
