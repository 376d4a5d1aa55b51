using System;

namespace TortaLin.Utils
{
    /// <summary>
    /// Tag is the clicked toast's event tag; its button's arguments hold the same and are not kept.
    /// </summary>
    public class ToastButtonClickedEventArgs : EventArgs
    {
        public ToastButtonClickedEventArgs(string tag, string arguments)
        {
            Tag = tag;
        }

        public string Tag { get; }
    }
}
