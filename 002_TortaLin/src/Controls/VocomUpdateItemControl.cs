/*
 * Shows one device as a small tile: its serial number in a label and an image chosen by the item's
 * variant. Setting Item refreshes both child controls at once. The private handlers re-raise every
 * mouse and click event from the two children as this control's own events, so code subscribed to
 * the control sees input wherever on the tile it lands.
 */
using System;
using System.Windows.Forms;
using LorreLor.Data;
using TortaLin.ViewModel.Data;

namespace TortaLin.Controls
{
    public partial class VocomUpdateItemControl : UserControl
    {
        private VocomUpdateItem item;

        public VocomUpdateItemControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the parameterless constructor first so the child controls exist before the Item
        /// setter writes into them.
        /// </summary>
        public VocomUpdateItemControl(VocomUpdateItem item) 
            : this()
        {
            Item = item;
        }

        #region Properties

        public VocomUpdateItem Item
        {
            get => item;
            set
            {
                item = value;
                // A null item clears both the text and the image, so a reused tile keeps nothing
                // of its previous device.
                if (value is null)
                {
                    SerialNumberLabel.Text = null;
                    VocomVariantIcon.Image = null;
                }
                else
                {
                    // set items
                    SerialNumberLabel.Text = value.SerialNumber;
                    // set icon
                    switch (value.Variant)
                    {
                        case Variant.Vocom1:
                            VocomVariantIcon.Image = TortaLinResources.VocomV1_Update;
                            break;
                        case Variant.Vocom2:
                            VocomVariantIcon.Image = TortaLinResources.VocomV2_Update;
                            break;
                        case Variant.Vocom3:
                            VocomVariantIcon.Image = TortaLinResources.VocomV3_Update;
                            break;
                        // Any variant other than the three handled ones leaves the tile without an
                        // icon while the serial number is still shown.
                        default:
                            VocomVariantIcon.Image = null;
                            break;
                    }
                }
            }
        }

        #endregion // Properties

        private void VocomVariantIcon_MouseDown(object sender, MouseEventArgs e)
        {
            // The event args are passed on unchanged, so their coordinates are relative to the
            // icon, not to this control.
            OnMouseDown(e);
        }

        private void VocomVariantIcon_MouseMove(object sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        private void VocomVariantIcon_MouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        private void VocomVariantIcon_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }

        private void SerialNumberLabel_MouseDown(object sender, MouseEventArgs e)
        {
            // The same forwarding as for the icon. Here the coordinates are relative to the label,
            // whose top-left corner sits at (-4, 63) in this control.
            OnMouseDown(e);
        }

        private void SerialNumberLabel_MouseMove(object sender, MouseEventArgs e)
        {
            OnMouseMove(e);
        }

        private void SerialNumberLabel_MouseUp(object sender, MouseEventArgs e)
        {
            OnMouseUp(e);
        }

        private void SerialNumberLabel_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }
    }
}
