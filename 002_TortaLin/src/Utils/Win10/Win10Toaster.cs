/*
 * Shows Windows toast notifications through one notifier created for a fixed application id. There
 * are two kinds: plain toasts filled from a system template, and interactive toasts built as XML
 * with an optional button. Interactive toasts stay in a list until the user activates them, until
 * they are removed by tag pattern, or until Dispose. Activation is moved onto the dispatcher's
 * thread before ToastButtonClicked is raised with the toast's tag and arguments. If the notifier
 * cannot be created, every show and hide call does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Windows.UI.Notifications;
using TortaLin.Properties;
using TortaLin.ViewModel;
using LorreLor.Data;

namespace TortaLin.Utils.Win10
{
    internal class Win10Toaster : IToaster, IDisposable
    {
        private readonly IDispatcher m_dispatcher;
        private readonly ToastNotifier m_tnToaster;
        /// <summary>
        /// Holds only interactive toasts. Plain toasts from ShowToast are never added, so
        /// RemoveInteractiveMessages and Dispose do not hide them.
        /// </summary>
        private readonly List<ToastNotification> m_tnInteractiveList = new List<ToastNotification>();
        /// <summary>
        /// Starts true and is switched off for good after the first failed attempt to set
        /// ExpiresOnReboot, so later toasts skip the attempt.
        /// </summary>
        private bool m_supportsExpiresOnReboot = true;

        public event EventHandler<ToastButtonClickedEventArgs> ToastButtonClicked;

        public Win10Toaster(IDispatcher dispatcher)
        {
            m_dispatcher = dispatcher;
            // A failure is only logged. m_tnToaster then stays null and the instance is still
            // constructed.
            try
            {
                if (m_tnToaster is null)
                    m_tnToaster = ToastNotificationManager.CreateToastNotifier("brivefen.vocom2.vciconfig");
            }
            catch (Exception ex)
            {
                Logger.Exception("Creating Win10 Notification-Manager failed.",  ex);
            }
        }

        private void OnToastButtonClicked(ToastNotification sender, object e)
        {
            // Activated may be raised on another thread. When the dispatcher asks for it, the
            // handler re-enters itself through Invoke, so the code below runs on the dispatcher's
            // thread. With no dispatcher it runs on the calling thread.
            if (m_dispatcher?.InvokeRequired ?? false)
            {
                m_dispatcher.Invoke(new Action(() => OnToastButtonClicked(sender, e)));
                return;
            }

            // Only ToastActivatedEventArgs carry arguments. Other args raise no event, but the
            // toast is still dropped from the list. For toasts from ShowInteractiveToast, Tag is
            // the eventTag they were shown with.
            if (e is ToastActivatedEventArgs args)
            {
                ToastButtonClicked?.Invoke(this, new ToastButtonClickedEventArgs(sender.Tag, args.Arguments));
            }
            m_tnInteractiveList?.Remove(sender);
        }

        #region IDisposable implementation

        private bool disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Hides and forgets every interactive toast still tracked. This happens only
                    // on explicit disposal, and the disposed flag makes repeated calls do nothing.
                    RemoveInteractiveToasts();
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IToaster implementation

        public void ShowMessage(ToolTipIcon icon, Variant variant, string title, string message, bool autoDismiss = false)
        {
            // Toasts do not use the icon; only the variant picks the image, for interactive
            // messages too.
            ShowToast(variant, title, message, autoDismiss);
        }

        public void ShowInteractiveMessage(ToolTipIcon icon, Variant variant, string title, string message,
            string buttonText, string eventTag)
        {
            ShowInteractiveToast(variant, title, message, buttonText, eventTag);
        }

        public void RemoveInteractiveMessages(string eventTagPattern = null)
        {
            RemoveInteractiveToasts(eventTagPattern);
        }

        #endregion

        #region Internals

        private void ShowToast(Variant variant, string title, string message, bool autoDismiss)
        {
            Windows.Data.Xml.Dom.XmlDocument toastXml =
                    ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastImageAndText02);

            // Fill in the text elements
            Windows.Data.Xml.Dom.XmlNodeList stringElements = toastXml.GetElementsByTagName("text");
            // Text nodes are filled by position: the first template text element gets the title
            // and the second gets the message. Any further ones stay empty.
            for (int i = 0; i < stringElements.Length; i++)
            {
                switch (i)
                {
                    case 0:
                        stringElements[i].AppendChild(toastXml.CreateTextNode(title));
                        break;
                    case 1:
                        stringElements[i].AppendChild(toastXml.CreateTextNode(message));
                        break;
                }
            }

            // Specify the absolute path to an image
            Windows.Data.Xml.Dom.IXmlNode imageAttribute = toastXml
                .GetElementsByTagName("image")[0].Attributes.GetNamedItem("src");
            imageAttribute.NodeValue = GetToastImagePath(variant);

            var toast = new ToastNotification(toastXml);
            // Without autoDismiss no Dismissed handler is attached, and a timed-out toast is left
            // to the system.
            if (autoDismiss)
            {
                // strange, but: we need to discard the toast manually on ToastDismissalReason.TimedOut
                toast.Dismissed += DiscardChilledToast;
            }

            m_tnToaster?.Show(toast);
        }

        private void ShowInteractiveToast(Variant variant, string title, string message, string buttonText, string eventTag)
        {
            Windows.Data.Xml.Dom.XmlDocument toastXml = new Windows.Data.Xml.Dom.XmlDocument();
            var toastElement = toastXml.AddElement("toast");

            var visualElement = toastElement.AddElement("visual");
            // Uses the same ToastImageAndText02 template as ShowToast, but built by hand so an
            // actions element can sit next to visual.
            var bindingElement = visualElement.AddElement("binding", "template", "ToastImageAndText02");
            var imageElement = bindingElement.AddElement("image", "id", "1", "src", GetToastImagePath(variant));
            var textElement = bindingElement.AddElement("text", "id", "1");
            textElement.SetText(title);
            textElement = bindingElement.AddElement("text", "id", "2");
            textElement.SetText(message);

            // A null buttonText gives a toast with no button, while an empty string still adds
            // one. With background activation, eventTag comes back as the Arguments seen in
            // OnToastButtonClicked.
            if (buttonText != null)
            {
                var actionsElement = toastElement.AddElement("actions");
                actionsElement.AddElement("action", 
                    "activationType", "background", "arguments", eventTag, "content", buttonText);
            }

            ToastNotification toast = new ToastNotification(toastXml)
            {
                Tag = eventTag,
                SuppressPopup = false,
                Priority = ToastNotificationPriority.High,
            };

            ExpireOnReboot(toast);

            // The toast is tracked and its handler attached before Show, so it is already in the
            // list when Activated can first fire.
            m_tnInteractiveList.Add(toast);

            toast.Activated += OnToastButtonClicked;

            m_tnToaster?.Show(toast);
        }

        #pragma warning disable CA1822 // Mark members as static

        private void ExpireOnReboot(ToastNotification toast)
        {
            // Any exception from setting the property is taken as lack of support. It is logged at
            // debug level, and the flag stops further attempts on this instance.
            if (m_supportsExpiresOnReboot)
            {
                try
                {
                    ExpireOnRebootInt(toast);
                }
                catch (Exception ex)
                {
                    Logger.Debug($"ToastNotification::ExpiresOnReboot is not supported: {ex.Message}");
                    m_supportsExpiresOnReboot = false;
                }
            }
        }

        private void ExpireOnRebootInt(ToastNotification toast)
        {
            toast.ExpiresOnReboot = true;
        }

        private void DiscardChilledToast(ToastNotification sender, ToastDismissedEventArgs e)
        {
            // Only time-outs are handled; dismissals by the user or the app pass through. Hide
            // runs through the dispatcher, so nothing happens when there is none. Exceptions
            // thrown here are logged at debug level and dropped.
            if (e.Reason == ToastDismissalReason.TimedOut)
            {
                try
                {
                    m_dispatcher?.Invoke(new Action(() =>
                    {
                        m_tnToaster?.Hide(sender);
                    }));
                }
                catch (Exception ex)
                {
                    Logger.Debug($"DiscardChilledToast reports {ex.Message}");
                }
            }
        }

        private static string GetToastImagePath(Variant variant)
        {
            // Variant value 2 gives "TortaLinToastIconVocom2.png" under
            // Toaster.ResourcesPath. Renumbering Variant therefore needs matching image files.
            return Path.Combine(Toaster.ResourcesPath, $"TortaLinToastIconVocom{(int)variant}.png");
        }

        private void RemoveInteractiveToasts(string eventTagPattern = null)
        {
            // ToArray walks a copy, because the loop removes entries from the list itself.
            foreach (var toast in m_tnInteractiveList.ToArray())
            {
                try
                {
                    // A null or empty pattern matches every toast. Otherwise the tag must contain
                    // the pattern as a case-sensitive substring: pattern "dev" matches tags
                    // "dev-1" and "update-dev" but not "Dev-1". A toast with a null tag never
                    // matches a pattern.
                    if (String.IsNullOrEmpty(eventTagPattern) || (toast.Tag?.Contains(eventTagPattern) ?? false))
                    {
                        // The entry leaves the list before Hide, so a toast whose Hide throws is
                        // no longer tracked, and the loop goes on with the next one.
                        m_tnInteractiveList.Remove(toast);
                        m_tnToaster?.Hide(toast);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug($"RemoveInteractiveToasts reports {ex.Message}");
                }
            }
        }

        #region ToastActions

        /// <summary>
        /// Unused: event handler for ToastNotification Activated
        /// </summary>
        private static void ToastActivated(ToastNotification sender, object e)
        {
            // An activation with arguments is logged together with them; any other activation is
            // logged as a plain one.
            if (e is ToastActivatedEventArgs args)
            {
                Logger.Debug($"The user clicked the toast button: Arguments: <{args.Arguments}>.");
            }
            else
            {
                Logger.Debug("The user activated the toast.");
            }
        }

        /// <summary>
        /// Unused: event handler for ToastNotification Dismissed
        /// </summary>
        private static void ToastDismissed(ToastNotification sender, ToastDismissedEventArgs e)
        {
            string reason;
            switch (e.Reason)
            {
                case ToastDismissalReason.ApplicationHidden:
                    reason = "The app hid the toast using ToastNotifier.Hide";
                    break;
                case ToastDismissalReason.UserCanceled:
                    reason = "The user dismissed the toast";
                    break;
                case ToastDismissalReason.TimedOut:
                    reason = "The toast has timed out";
                    break;
                default:
                    reason = $"Unknown toast dismissal reason: {e.Reason}";
                    break;
            }

            Logger.Debug(reason);
        }

        /// <summary>
        /// Unused: event handler for ToastNotification Failed
        /// </summary>
        private static void ToastFailed(ToastNotification sender, ToastFailedEventArgs e)
        {
            Logger.Exception("The toast encountered an error", e?.ErrorCode);
        }

        #endregion // ToastActions

        #pragma warning restore CA1822 // Mark members as static
        #endregion // Internals
    }
}
