using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TortaLin.ViewModel.Data;
using VocomDevices;

namespace TortaLin.ViewModel
{
    /// <summary>
    /// The tray icon with its context menu. Device items go at the top of the menu, above the
    /// items the menu came with (Exit); their clicks are passed on as ContextMenuItemClicked.
    /// A left click is reported as single click only when no second click follows within the
    /// double-click time.
    /// </summary>
    internal class DeviceTray : IDeviceTray
    {
        private readonly NotifyIcon notifyIcon;
        private readonly ContextMenuStrip contextMenu;
        private readonly IDeviceTrayIcon trayIcon;
        private readonly IDeviceTrayToolTip toolTip;
        private readonly Timer singleClickTimer = new Timer();
        private MouseEventArgs singleClickArgs;

        public event EventHandler ContextMenuItemClicked;
        public event EventHandler<MouseEventArgs> SysTraySingleClick;
        public event EventHandler<MouseEventArgs> SysTrayDoubleClick;

        public DeviceTray(NotifyIcon notifyIcon, IDeviceTrayIcon trayIcon, IDeviceTrayToolTip toolTip)
        {
            this.notifyIcon = notifyIcon;
            this.contextMenu = notifyIcon.ContextMenuStrip;
            this.trayIcon = trayIcon;
            this.toolTip = toolTip;

            singleClickTimer.Interval = SystemInformation.DoubleClickTime;
            singleClickTimer.Tick += (sender, e) =>
            {
                singleClickTimer.Stop();
                SysTraySingleClick?.Invoke(this, singleClickArgs);
            };
            this.notifyIcon.MouseClick += NotifyIcon_MouseClick;
            this.notifyIcon.MouseDoubleClick += NotifyIcon_MouseDoubleClick;
        }

        public IEnumerable<DeviceToolStripMenuItem> DeviceContextMenuItems => contextMenu.Items.OfType<DeviceToolStripMenuItem>().ToArray();

        /// <summary>
        /// NotifyIcon opens its menu itself only on a right click; its own way of opening it is
        /// used where the platform has one, so the menu closes when the user clicks elsewhere.
        /// </summary>
        public bool ShowContextMenu()
        {
            MethodInfo showContextMenu = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
            if (showContextMenu != null)
            {
                showContextMenu.Invoke(notifyIcon, null);
            }
            else
            {
                contextMenu.Show(Cursor.Position);
            }

            return contextMenu.Visible;
        }

        public void AddDeviceContextMenuItem(Device dmDevice, bool isChecked)
        {
            contextMenu.Items.Insert(DeviceContextMenuItems.Count(), new DeviceToolStripMenuItem(dmDevice, DeviceMenuItem_Click, isChecked));
        }

        public void RemoveDeviceContextMenuItem(DeviceToolStripMenuItem item)
        {
            contextMenu.Items.Remove(item);
            item.Dispose();
        }

        public void Update(Device dmMonitoredDevice)
        {
            if (trayIcon.Update(dmMonitoredDevice))
            {
                notifyIcon.Icon = trayIcon.GetTrayIcon();
            }

            if (toolTip.Update(dmMonitoredDevice))
            {
                notifyIcon.Text = toolTip.GetToolTipText();
            }

            foreach (DeviceToolStripMenuItem item in DeviceContextMenuItems)
            {
                item.IsChecked = item.Device.SerialNumber == dmMonitoredDevice?.SerialNumber;
            }
        }

        private void DeviceMenuItem_Click(object sender, EventArgs e)
        {
            ContextMenuItemClicked?.Invoke(sender, e);
        }

        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                singleClickArgs = e;
                singleClickTimer.Start();
            }
        }

        private void NotifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            singleClickTimer.Stop();
            SysTrayDoubleClick?.Invoke(this, e);
        }
    }
}
