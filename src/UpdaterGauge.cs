using System.ComponentModel;

namespace IU_LogDataRS
{
    /// <summary>
    /// Binding source of a dashboard gauge: the gauge's CurrentValue follows NewValue.
    /// </summary>
    public class UpdaterGauge : INotifyPropertyChanged
    {
        private double newValue;

        public event PropertyChangedEventHandler PropertyChanged;

        public UpdaterGauge(double startValue)
        {
            newValue = startValue;
        }

        public double NewValue
        {
            get { return newValue; }
            set
            {
                newValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("NewValue"));
            }
        }
    }
}
