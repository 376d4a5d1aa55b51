/*
 * Contract for an enumerable device collection with collection and property change notifications,
 * lists of added and removed devices, a changed flag, reset, and update from a device list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using VocomDevices;

namespace TortaLin.ViewModel
{
    public interface IObservableDeviceCollection
        : IEnumerable<Device>, IEnumerable, INotifyCollectionChanged, INotifyPropertyChanged
    {
        // Public properties

        IEnumerable<Device> AddedItems { get; }

        IEnumerable<Device> RemovedItems { get; }

        bool IsCollectionChanged { get; }

        // Methods

        void Reset();

        void Update(IEnumerable<Device> deviceList);
    }

}
