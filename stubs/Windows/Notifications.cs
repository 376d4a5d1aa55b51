// Stand-in for the Windows Runtime toast API (Windows.UI.Notifications, and the
// Windows.Foundation.TypedEventHandler its events use). The notifier keeps the toasts it shows,
// as the action center does, until they are hidden; a toast that has been up for
// ToastNotifier.PopupTime times out (Dismissed, TimedOut) but stays listed. Only the members the
// tray's toaster calls are here.
using System;
using System.Collections.Generic;
using System.Threading;
using Windows.Data.Xml.Dom;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.UI.Notifications
{
    using Windows.Foundation;

    public enum ToastTemplateType
    {
        ToastImageAndText02 = 1
    }

    public enum ToastNotificationPriority
    {
        High = 1
    }

    public enum ToastDismissalReason
    {
        UserCanceled = 0,
        ApplicationHidden = 1,
        TimedOut = 2
    }

    public sealed class ToastActivatedEventArgs
    {
        public string Arguments { get; }
    }

    public sealed class ToastDismissedEventArgs
    {
        internal ToastDismissedEventArgs(ToastDismissalReason reason) => Reason = reason;

        public ToastDismissalReason Reason { get; }
    }

    /// <summary>The toaster has a handler for failures, which this stand-in never reports.</summary>
    public sealed class ToastFailedEventArgs
    {
        public Exception ErrorCode { get; }
    }

    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content) => Content = content;

        public XmlDocument Content { get; }
        public string Tag { get; set; }
        public bool SuppressPopup { get; set; }
        public ToastNotificationPriority Priority { get; set; }
        public bool ExpiresOnReboot { get; set; }

        /// <summary>Raised by the user's click on the toast; no one clicks here.</summary>
        public event TypedEventHandler<ToastNotification, object> Activated;
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;

        internal void OnDismissed(ToastDismissalReason reason) => Dismissed?.Invoke(this, new ToastDismissedEventArgs(reason));
    }

    public sealed class ToastNotifier
    {
        /// <summary>How long a toast stays up before it times out, in milliseconds.</summary>
        public const int PopupTime = 7000;

        private readonly List<ToastNotification> shown = new List<ToastNotification>();

        internal ToastNotifier()
        {
        }

        /// <summary>
        /// A toast with a popup times out after PopupTime on a pool thread, as the system raises
        /// its events off the UI thread.
        /// </summary>
        public void Show(ToastNotification notification)
        {
            lock (shown) shown.Add(notification);
            if (!notification.SuppressPopup)
            {
                Timer timer = null;
                timer = new Timer(_ =>
                {
                    timer.Dispose();
                    if (IsShown(notification))
                        notification.OnDismissed(ToastDismissalReason.TimedOut);
                }, null, PopupTime, Timeout.Infinite);
            }
        }

        public void Hide(ToastNotification notification)
        {
            bool removed;
            lock (shown) removed = shown.Remove(notification);
            if (removed)
                notification.OnDismissed(ToastDismissalReason.ApplicationHidden);
        }

        private bool IsShown(ToastNotification notification)
        {
            lock (shown) return shown.Contains(notification);
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId) => new ToastNotifier();

        /// <summary>An image and two text lines: title and message.</summary>
        public static XmlDocument GetTemplateContent(ToastTemplateType type)
        {
            var document = new XmlDocument();
            document.LoadXml("<toast><visual><binding template=\"" + type + "\"><image id=\"1\" src=\"\"/><text id=\"1\"></text><text id=\"2\"></text></binding></visual></toast>");
            return document;
        }
    }
}
