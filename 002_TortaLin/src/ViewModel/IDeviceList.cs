/*
 * Contract exposing all devices and the shown devices as observable collections, with reset and
 * update.
 */
using VocomDevices;
using LorreLor.Data;

namespace TortaLin.ViewModel
{
    public interface IDeviceList
    {
        IObservableDeviceCollection AllDevices { get; }

        IObservableDeviceCollection ShownDevices { get; }

        void Reset();

        void Update();
    }

}
