/*
 * Contract for the system tray entry: events for context menu clicks and for single and double
 * mouse clicks, showing the context menu, a list of per-device menu items that can be added with a
 * checked state or removed, and updating from the monitored device.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VocomDevices;
using LorreLor.Data;

namespace TortaLin.ViewModel
{

    public interface IDeviceTray
    {
        // Events

        event EventHandler ContextMenuItemClicked;

        event EventHandler<MouseEventArgs> SysTraySingleClick;

        event EventHandler<MouseEventArgs> SysTrayDoubleClick;

        // Public methods

        bool ShowContextMenu();

        IEnumerable<TortaLin.ViewModel.Data.DeviceToolStripMenuItem> DeviceContextMenuItems { get; }

        void AddDeviceContextMenuItem(Device dmDevice, bool isChecked);

        void RemoveDeviceContextMenuItem(TortaLin.ViewModel.Data.DeviceToolStripMenuItem item);

        void Update(Device dmMonitoredDevice);
    }
}
