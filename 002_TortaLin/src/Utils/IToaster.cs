/*
 * Contract for notification messages: plain ones that may auto-dismiss, and interactive ones with
 * a button and an event tag that can be removed by tag pattern; ToastButtonClicked reports their
 * button clicks.
 */
using System;
using System.Windows.Forms;
using LorreLor.Data;

namespace TortaLin.Utils
{

    internal interface IToaster
    {

        #region Events

        event EventHandler<ToastButtonClickedEventArgs> ToastButtonClicked;

        #endregion Events

        #region Methods

        void ShowMessage(ToolTipIcon icon, Variant variant, string title, string message, bool autoDismiss = false);
        void ShowInteractiveMessage(ToolTipIcon icon, Variant variant, string title, string message, string buttonText, string eventTag);
        void RemoveInteractiveMessages(string eventTagPattern = null);

        #endregion Methods
    }

}
