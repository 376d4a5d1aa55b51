/*
 * A context-menu item for one device: its text is the device name, its Name is the serial number,
 * and its icon depends on the device variant and whether the item is checked. The constructor and
 * the IsChecked setter both get the icon from GetMenuImage, so the icon always matches the current
 * checked state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VocomDevices;
using LorreLor.Data;

namespace TortaLin.ViewModel.Data
{
    public class DeviceToolStripMenuItem : ToolStripMenuItem
    {
        /// <summary>
        /// Static, so each icon is loaded once and shared by every item.
        /// </summary>
        private static readonly Image ContextMenu_VocomV1 = TortaLinResources.ContextMenu_VocomV1;
        private static readonly Image ContextMenu_VocomV2 = TortaLinResources.ContextMenu_VocomV2;
        private static readonly Image ContextMenu_VocomV3 = TortaLinResources.ContextMenu_VocomV3;
        private static readonly Image ContextMenu_VocomV1_Checked = TortaLinResources.ContextMenu_VocomV1_Checked;
        private static readonly Image ContextMenu_VocomV2_Checked = TortaLinResources.ContextMenu_VocomV2_Checked;
        private static readonly Image ContextMenu_VocomV3_Checked = TortaLinResources.ContextMenu_VocomV3_Checked;

        private bool isChecked;

        public Device Device { get; }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                // Replaces the image only when the state actually changes.
                if (isChecked != value)
                {
                    isChecked = value;
                    Image = GetMenuImage(Device, value);
                }
            }
        }

        /// <summary>
        /// The base constructor sets the text, the initial icon, the click handler and the item
        /// Name, which is the serial number.
        /// </summary>
        public DeviceToolStripMenuItem(Device device, EventHandler onClick, bool isChecked) : base(device.Name, GetMenuImage(device, isChecked),
            onClick, device.SerialNumber)
        {
            Device = device;
            this.isChecked = isChecked;
            // Shows the icon at its own size instead of scaling it to the strip's image size.
            ImageScaling = ToolStripItemImageScaling.None;
        }

        private static Image GetMenuImage(Device _dmDevice, bool isChecked)
        {
            switch (_dmDevice.Variant)
            {
                case Variant.Vocom_1:
                    return isChecked ? ContextMenu_VocomV1_Checked : ContextMenu_VocomV1;
                case Variant.Vocom_2:
                    return isChecked ? ContextMenu_VocomV2_Checked : ContextMenu_VocomV2;
                case Variant.Vocom_3:
                // Vocom_3 and any unlisted variant use the V3 icons. For example, Vocom_2 with
                // isChecked true returns ContextMenu_VocomV2_Checked.
                default:
                    return isChecked ? ContextMenu_VocomV3_Checked : ContextMenu_VocomV3;
            }
        }
    }
}
