/*
 * Event data holding a settable number of minutes.
 */
using System;

namespace TortaLin.ViewModel.Data
{
    public class ReminderButtonClickedEventArgs : EventArgs
    {
        public int Minutes { get; set; }
    }
}
