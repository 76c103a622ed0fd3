using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace App2.ViewModels
{
    /// <summary>
    /// What the FM page shows of the box's tuner: RDS text, frequency text, the slider position
    /// (0 to 100 across AppConstants' FM band) and the master volume.
    /// </summary>
    public class FMViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string _RDSText = "";
        string _FrequencyText = "";
        double _FrequencySliderValue;
        double _MasterVolume = -20;

        public string RDSText
        {
            get { return _RDSText; }
            set { setField(ref _RDSText, value); }
        }

        public string FrequencyText
        {
            get { return _FrequencyText; }
            set { setField(ref _FrequencyText, value); }
        }

        public double FrequencySliderValue
        {
            get { return _FrequencySliderValue; }
            set { setField(ref _FrequencySliderValue, value); }
        }

        public double MasterVolume
        {
            get { return _MasterVolume; }
            set { setField(ref _MasterVolume, value); }
        }

        void setField<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
