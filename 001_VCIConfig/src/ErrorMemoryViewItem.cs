/*
 * Holds the per-device state a view binds to: serial number, error memory entries, firmware and
 * capability flags, and the refresh, delete, filter and update commands. The error filter is a set
 * of source flags. When ApplyErrorFilter changes it, the new value is pushed into every entry in
 * ErrorMemoryItems, so the entries and this holder stay in step.
 */
using System.Collections.Generic;
using System.Windows;

namespace VCIConfig
{
    public class ErrorMemoryViewItem
    {
        public string SerialNumber { get; set; } = string.Empty;

        public List<Generics.Utils.ErrorMemoryItem> ErrorMemoryItems { get; } = new List<Generics.Utils.ErrorMemoryItem>();

        public bool HasDevice { get; set; }

        public bool CanRead { get; set; }

        public bool CanExecute { get; set; }

        public bool IsFirmwareVersionUpToDate { get; set; }

        public bool IsFirmwareVersionUpdateable { get; set; }

        public bool IsFirmwareVersionSwappable { get; set; }

        public bool IsDongleDevice { get; set; }

        public bool IsSecureFirmwareInstalled { get; set; }

        public bool IsRegularFirmwareUpdatePackagePresent { get; set; }

        public bool IsSecureFirmwareUpdatePackagePresent { get; set; }

        public string FirmwareVersionUpToDateText { get; set; }

        public VocomViewModel.Wpf.SimpleCommandEx RefreshCommand { get; set; }

        public VocomViewModel.Wpf.SimpleCommandEx DeleteCommand { get; set; }

        public VocomViewModel.Wpf.SimpleCommandEx FilterCommand { get; set; }

        public VocomViewModel.Wpf.SimpleCommandEx UpdateCommand { get; set; }

        private Generics.Utils.ErrorMemoryItem.Source m_ErrorFilter = Generics.Utils.ErrorMemoryItem.Source.All;
        public Generics.Utils.ErrorMemoryItem.Source ErrorFilter
        {
            get => m_ErrorFilter;
            // Private so changes go through ApplyErrorFilter; an unchanged value returns early and
            // leaves the entries untouched.
            private set
            {
                if (m_ErrorFilter != value)
                {
                    m_ErrorFilter = value;

                    var errorItems = ErrorMemoryItems;
                    if (errorItems != null)
                    {
                        foreach (var errorItem in errorItems)
                        {
                            errorItem.ErrorFilter = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets or clears the given source bits in the current filter and returns whether any bit
        /// remains. An empty result is stored only when force is true; for example, clearing the
        /// only set bit yields 0, which returns false and keeps the old filter unless forced.
        /// </summary>
        public bool ApplyErrorFilter(Generics.Utils.ErrorMemoryItem.Source source, bool value, bool force = false)
        {
            var current = value ? ErrorFilter | source : ErrorFilter & ~source;
            var isEnabled = (uint)current != 0;


            if (((uint)current != 0) || force)
            {
                ErrorFilter = current;
            }

            return isEnabled;
        }
    }
}
