/*
 * Keeps an observable list of devices in step with a fresh device list, matching items through
 * snComparer. It records what was added and removed in the last Update. Matching items are not
 * replaced: DeepCopy is called on the existing item with the incoming device as argument, so the
 * object already in the collection stays in place.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using VocomDevices;

namespace TortaLin.ViewModel.Data
{
	internal class ObservableDeviceCollection : ObservableCollection<Device>, IObservableDeviceCollection
	{
		private static readonly DeviceSerialNumberComparer snComparer = new DeviceSerialNumberComparer();
		public IEnumerable<Device> AddedItems { get; private set; }
		public IEnumerable<Device> RemovedItems { get; private set; }
		
		public bool IsCollectionChanged => AddedItems.Any() || RemovedItems.Any();
		
		/// <summary>
		/// ToArray makes the deferred Intersect and Except queries run now. Update later changes
		/// this collection, and a lazy query that enumerated it at that point would throw.
		/// </summary>
		static IEnumerable<Device> SafeInnerLeftJoin(IEnumerable<Device> leftList, IEnumerable<Device> rightList)
		{
			return leftList.Intersect(rightList, snComparer).ToArray();
		}
		
		static IEnumerable<Device> SafeExclusiveLeft(IEnumerable<Device> leftList, IEnumerable<Device> rightList)
		{
			return leftList.Except(rightList, snComparer).ToArray();
		}
		
		static IEnumerable<Device> SafeExclusiveRight(IEnumerable<Device> leftList, IEnumerable<Device> rightList)
		{
			return SafeExclusiveLeft(rightList, leftList);
		}

		public ObservableDeviceCollection()
		{
			Reset();
		}
		
		public void Reset()
		{
			this.Clear();
			AddedItems = new Device[0];
			RemovedItems = new Device[0];
		}
		
		public void Update(IEnumerable<Device> deviceList)
		{
			// Example: when the collection holds {A, B} and the new list is {B, C}, AddedItems is
			// {C}, RemovedItems is {A}, and B is refreshed in place. Removals run before updates,
			// and updates before adds.
			AddedItems = SafeExclusiveLeft(deviceList, this);
			RemovedItems = SafeExclusiveRight(deviceList, this);
			IEnumerable<Device> innerItemsList = SafeInnerLeftJoin(deviceList, this);
			
			foreach(Device deviceToRemove in RemovedItems)
			{
				Remove(deviceToRemove);
			}
			foreach(Device dmDevice in innerItemsList)
			{
				this.FirstOrDefault(item => item.SerialNumber == dmDevice.SerialNumber)?.DeepCopy(dmDevice);
			}
			foreach(Device deviceToAdd in AddedItems)
			{
				Add(deviceToAdd);
			}
		}
	}
}
