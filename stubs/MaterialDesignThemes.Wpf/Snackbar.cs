// Stand-in for MaterialDesignThemes.Wpf.Snackbar, SnackbarMessage, ISnackbarMessageQueue and
// SnackbarMessageQueue (see AssemblyInfo.cs).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// A message bar that shows its content while IsActive. With a MessageQueue it shows the
    /// queued messages one after the other.
    /// </summary>
    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(Snackbar), new PropertyMetadata(false));

        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar), new PropertyMetadata(null, OnMessageQueueChanged));

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Snackbar snackbar = (Snackbar)d;
            (e.OldValue as SnackbarMessageQueue)?.Unpair(snackbar);
            (e.NewValue as SnackbarMessageQueue)?.Pair(snackbar);
        }
    }

    /// <summary>
    /// The message shown in a snackbar: its content and an optional action button.
    /// </summary>
    [TemplatePart(Name = ActionButtonPartName, Type = typeof(ButtonBase))]
    public class SnackbarMessage : ContentControl
    {
        private const string ActionButtonPartName = "PART_ActionButton";

        public static readonly DependencyProperty ActionContentProperty = DependencyProperty.Register(
            nameof(ActionContent), typeof(object), typeof(SnackbarMessage), new PropertyMetadata(null));

        public static readonly RoutedEvent ActionClickEvent = EventManager.RegisterRoutedEvent(
            nameof(ActionClick), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SnackbarMessage));

        private ButtonBase actionButton;

        static SnackbarMessage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SnackbarMessage), new FrameworkPropertyMetadata(typeof(SnackbarMessage)));
        }

        public object ActionContent
        {
            get => GetValue(ActionContentProperty);
            set => SetValue(ActionContentProperty, value);
        }

        /// <summary>
        /// Raised when the action button is clicked.
        /// </summary>
        public event RoutedEventHandler ActionClick
        {
            add => AddHandler(ActionClickEvent, value);
            remove => RemoveHandler(ActionClickEvent, value);
        }

        public override void OnApplyTemplate()
        {
            if (actionButton != null)
            {
                actionButton.Click -= OnActionButtonClick;
            }
            base.OnApplyTemplate();
            actionButton = GetTemplateChild(ActionButtonPartName) as ButtonBase;
            if (actionButton != null)
            {
                actionButton.Click += OnActionButtonClick;
            }
        }

        private void OnActionButtonClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(ActionClickEvent, this));
        }
    }

    public interface ISnackbarMessageQueue
    {
        /// <summary>
        /// Queues a message; it is shown once the messages before it have been shown.
        /// </summary>
        void Enqueue(object content);
    }

    /// <summary>
    /// Messages wait here until the snackbar that uses this queue shows them, each for
    /// <see cref="MessageDuration"/>. Enqueue may be called from any thread.
    /// </summary>
    public class SnackbarMessageQueue : ISnackbarMessageQueue
    {
        private static readonly TimeSpan MessageDuration = TimeSpan.FromSeconds(3);

        private readonly Queue<object> pending = new Queue<object>();
        private Snackbar snackbar;
        private bool isShowing;

        public void Enqueue(object content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            lock (pending)
            {
                pending.Enqueue(content);
            }
            snackbar?.Dispatcher.BeginInvoke(new Action(ShowNext));
        }

        internal void Pair(Snackbar target)
        {
            snackbar = target;
            target.Dispatcher.BeginInvoke(new Action(ShowNext));
        }

        internal void Unpair(Snackbar target)
        {
            if (snackbar == target)
            {
                snackbar = null;
            }
        }

        /// <summary>
        /// Runs on the snackbar's thread: shows the next message unless one is showing.
        /// </summary>
        private void ShowNext()
        {
            Snackbar target = snackbar;
            if (isShowing || target == null)
            {
                return;
            }
            object content;
            lock (pending)
            {
                if (pending.Count == 0)
                {
                    return;
                }
                content = pending.Dequeue();
            }
            isShowing = true;
            target.Content = content as SnackbarMessage ?? new SnackbarMessage { Content = content };
            target.IsActive = true;
            // The timer starts itself and runs the callback once on the snackbar's dispatcher.
            new DispatcherTimer(MessageDuration, DispatcherPriority.Normal, (sender, e) =>
            {
                ((DispatcherTimer)sender).Stop();
                target.IsActive = false;
                isShowing = false;
                ShowNext();
            }, target.Dispatcher);
        }
    }
}
