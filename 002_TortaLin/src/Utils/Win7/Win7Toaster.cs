/*
 * Implements the toaster with balloon tips on a given tray icon. Both kinds of message show a
 * plain balloon with title, text and icon, while variant, button text, event tag and auto-dismiss
 * are ignored. No button exists, so this class never raises ToastButtonClicked, and
 * RemoveInteractiveMessages has nothing to remove.
 */
using System;
using System.Windows.Forms;
using LorreLor.Data;
using TortaLin.Properties;

namespace TortaLin.Utils.Win7
{
    internal class Win7Toaster : IToaster
    {
        private readonly NotifyIcon m_niNotifyIcon;

        public event EventHandler<ToastButtonClickedEventArgs> ToastButtonClicked;

        public Win7Toaster(NotifyIcon notifyIcon)
        {
            m_niNotifyIcon = notifyIcon;
        }

        #region IToaster implementation

        public void ShowMessage(ToolTipIcon icon, Variant variant, string title, string message, bool autoDismiss = false)
        {
            ShowBalloon(icon, title, message);
        }

        public void ShowInteractiveMessage(ToolTipIcon icon, Variant variant, string title, string message,
            string buttonText, string eventTag)
        {
            ShowBalloon(icon, title, message);
        }

        public void RemoveInteractiveMessages(string eventTagPattern = null)
        {
        }

        #endregion

        #region Internals

        private void ShowBalloon(ToolTipIcon icon, string title, string message)
        {
            // The tray icon is shared, so each call overwrites the previous balloon's title, icon
            // and text before showing. The display timeout comes from the BalloonTimeOut setting.
            m_niNotifyIcon.BalloonTipTitle = title;
            m_niNotifyIcon.BalloonTipIcon = icon;
            m_niNotifyIcon.BalloonTipText = message;
            m_niNotifyIcon.ShowBalloonTip(Settings.Default.BalloonTimeOut);
        }

        #endregion // Internals
    }
}
