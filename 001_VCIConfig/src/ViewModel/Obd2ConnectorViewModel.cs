using System.Collections.ObjectModel;
using VocomViewModel;

namespace VCIConfig.ViewModel
{
    /// <summary>
    /// We might not always have the same number of pins in a connector, but can't handle that now.
    /// </summary>
    internal class Obd2ConnectorViewModel : INotifyPropertyChangedDictionaryImpl
    {
        /// <summary>
        /// Pin[0] is pin 1; the public setters take 1-based pin numbers.
        /// </summary>
        public ObservableCollection<Obd2PinViewModel> Pin { get; } = new ObservableCollection<Obd2PinViewModel>();

        public Obd2ConnectorViewModel()
            : base(true, false)
        {
            // Add 16 pins for J1962
            for (int i = 1; i <= 16; i++)
            {
                Pin.Add(new Obd2PinViewModel() { Number = i });
            }

            // Initialize
            Reset();
        }

        public void Reset()
        {
            for (int i = 0; i < Pin.Count; i++)
            {
                Pin[i].BackgroundColor = PinColor.Default;
                Pin[i].Voltage = null;
            }
        }

        public void SetColor(int pin, PinColor pinColor)
        {
            // The equality check avoids raising a change when the value is unchanged; a pin
            // outside 1..16 throws ArgumentOutOfRangeException.
            if (!Equals(Pin[pin - 1].BackgroundColor, pinColor))
                Pin[pin - 1].BackgroundColor = pinColor;
        }

        public void SetVoltage(int pin, string voltage)
        {
            if (!Equals(Pin[pin - 1].Voltage, voltage))
                Pin[pin - 1].Voltage = voltage;
        }
    }
}
