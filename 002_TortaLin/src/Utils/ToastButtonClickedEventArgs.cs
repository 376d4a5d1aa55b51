using System;

namespace TortaLin.Utils
{
    /// <summary>
    /// Tag is the clicked toast's event tag; Arguments are those of its button.
    /// </summary>
    public class ToastButtonClickedEventArgs : EventArgs
    {
        public ToastButtonClickedEventArgs(string tag, string arguments)
        {
            Tag = tag;
            Arguments = arguments;
        }

        public string Tag { get; }
        public string Arguments { get; }
    }
}
