/*
 * Shows a notification box that slides in from the right edge of its parent form. The left column
 * lists update item rows and can be scrolled; the right column holds the message text and the
 * reminder buttons. Changes to an observed item collection add or remove row controls with slide
 * animations. Each change then calls CalculateDimensions, which queues one deferred pass that
 * sizes the rows panel, measures the message and animates the box's height and position to the
 * parent's bottom-right corner. The animation start and stop handlers show or hide the parent form
 * according to formVisible, and report a screen point to UpdateFormInteraction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

using TortaLin.Animation;
using TortaLin.ViewModel;
using TortaLin.ViewModel.Data;

namespace TortaLin.Controls
{
    public partial class VocomUpdateNotificationControl : UserControl
    {
        /// <summary>
        /// Drives the animated geometry of this control and its children; GetItem returns the
        /// per-control handle whose Left, Top, Width and Height are set or animated.
        /// </summary>
        private readonly WindowAnimationController animation;
        /// <summary>
        /// Made from the window handle in the constructor and used only by CalculateLabel to
        /// measure the wrapped message text.
        /// </summary>
        private readonly Graphics graphics;
        /// <summary>
        /// Vertical space around BackPanel, read once at construction; with the designer sizes it
        /// is 399 - 363 = 36, and it is added back to the content height in CalculateDimensionsInt.
        /// </summary>
        private readonly int borderHeight;

        /// <summary>
        /// True while a layout pass is queued, so repeated triggers before it runs merge into one
        /// pass.
        /// </summary>
        private bool calculateDimensions;
        /// <summary>
        /// Intended visibility; AnimationStopped hides the parent form when this is false.
        /// </summary>
        private bool formVisible;
        /// <summary>
        /// Set by ShowNotification so that the next layout pass starts the slide-in from the right
        /// edge.
        /// </summary>
        private bool showPending;
        /// <summary>
        /// Drag state for scrolling the item column; mouseDragY is the Y of the press, in the
        /// sender's coordinates.
        /// </summary>
        private bool mouseDragActive;
        private int mouseDragY;


        public event EventHandler<ReminderButtonClickedEventArgs> ReminderButtonClicked;

        private void OnReminderButtonClicked(int minutes)
        {
            ReminderButtonClicked?.Invoke(this, new ReminderButtonClickedEventArgs() { Minutes = minutes });
        }


        /// <summary>
        /// Order matters: CreateControl must run before Graphics.FromHwnd needs Handle, and
        /// borderHeight is read before any layout pass resizes the control.
        /// </summary>
        public VocomUpdateNotificationControl()
        {
            InitializeComponent();
            UpdateLocalization();

            ItemControls = new SortedList<VocomUpdateItem, VocomUpdateItemControl>();

            animation = new WindowAnimationController(this);
            animation.ItemAdded += AnimationListChanged;
            animation.ItemRemoved += AnimationListChanged;
            animation.AnimationStarted += AnimationStarted;
            animation.AnimationStopped += AnimationStopped;

            CreateControl();

            graphics = Graphics.FromHwnd(Handle);
            borderHeight = Height - BackPanel.Height;

            VocomItemsPanel.MouseDown += VocomItemsMouseDown;
            VocomItemsPanel.MouseMove += VocomItemsMouseMove;
            VocomItemsPanel.MouseUp += VocomItemsMouseUp;
            VocomItemsPanel.MouseWheel += VocomItemsMouseWheel;

            VocomItemsScrollPanel.MouseDown += VocomItemsMouseDown;
            VocomItemsScrollPanel.MouseMove += VocomItemsMouseMove;
            VocomItemsScrollPanel.MouseUp += VocomItemsMouseUp;
            VocomItemsScrollPanel.MouseWheel += VocomItemsMouseWheel;

            // Seeds the rows panel's animated geometry to the scroll panel's size before the first
            // layout pass, so that VocomItemsScroll has a height to clamp against.
            Load += (sender, e) =>
            {
                WindowAnimationControl vcAnim = animation.GetItem(VocomItemsPanel);

                vcAnim.Left.SetValue(0);
                vcAnim.Top.SetValue(0);

                vcAnim.Width.SetValue(VocomItemsScrollPanel.Width);
                vcAnim.Height.SetValue(VocomItemsScrollPanel.Height);

                CalculateDimensions();
            };
        }

        /// <summary>
        /// Called from the constructor before a ParentForm exists, when CalculateDimensions returns
        /// at once; later calls re-measure because the new texts can change the message height.
        /// </summary>
        public void UpdateLocalization()
        {
            HeadlineLabel.Text = Utils.LocalizationHelper.LanguageResources.Reminder_Caption;
            UpdateLabel.Text = Utils.LocalizationHelper.LanguageResources.Reminder_UsbMessage;

            SetReminderLabel.Text = Utils.LocalizationHelper.LanguageResources.Reminder_SetReminder_Caption;

            SetReminder15Button.Text = Utils.LocalizationHelper.LanguageResources.Reminder_SetReminder_15Minutes;
            SetReminder30Button.Text = Utils.LocalizationHelper.LanguageResources.Reminder_SetReminder_30Minutes;
            SetReminder60Button.Text = Utils.LocalizationHelper.LanguageResources.Reminder_SetReminder_60Minutes;
            SetReminder120Button.Text = Utils.LocalizationHelper.LanguageResources.Reminder_SetReminder_120Minutes;

            CalculateDimensions();
        }




        /// <summary>
        /// Keys keep sorted order, and that order sets the top-to-bottom placement of the rows.
        /// </summary>
        private SortedList<VocomUpdateItem, VocomUpdateItemControl> ItemControls { get; }

        private WindowAnimationControl AnimatedNotificationControl => animation.GetItem(this);

        /// <summary>
        /// Only subscribes to changes, so items already in the collection get no row until a later
        /// change event.
        /// </summary>
        public void SetObservedItems(ObservableCollection<VocomUpdateItem> items)
        {
            items.CollectionChanged += Items_CollectionChanged;
        }

        /// <summary>
        /// Does nothing if the box is already shown or there is no parent form; the work is posted
        /// through Task.Run and Invoke, so it runs on the UI thread after the current call returns.
        /// </summary>
        public void ShowNotification()
        {
            if (!formVisible && ParentForm != null)
            {
                Task.Run(() => Invoke(new Action(() =>
                {
                    ParentForm.Visible = formVisible = true;
                    showPending = true;

                    CalculateDimensions();
                })));
            }
        }

        /// <summary>
        /// Slides the box off the right edge of the parent form; once the animation stops,
        /// AnimationStopped hides the form because formVisible is now false.
        /// </summary>
        public void HideNotification()
        {
            if (formVisible && ParentForm != null)
            {
                formVisible = false;
                showPending = false;
                AnimatedNotificationControl.Left.StartAnimation(ParentForm.Width, 5);
            }
        }



        /// <summary>
        /// A duplicate item is ignored. The row is wired for drag scrolling but is placed in the
        /// panel only later, by StartAnimation.
        /// </summary>
        private void AddControl(VocomUpdateItem item)
        {
            if (!ItemControls.ContainsKey(item))
            {
                var control = new VocomUpdateItemControl(item);

                control.MouseDown += VocomItemsMouseDown;
                control.MouseMove += VocomItemsMouseMove;
                control.MouseUp += VocomItemsMouseUp;

                ItemControls.Add(item, control);
            }
        }

        /// <summary>
        /// y is the running top of the next row. A new row starts at -Width and slides to 0; an
        /// existing row animates its Top to y. With rows 40 high, the third row gets y = 80 and y
        /// comes back as 120.
        /// </summary>
        private void StartAnimation(VocomUpdateItem item, bool isAddedControl, ref int y)
        {
            if (ItemControls.ContainsKey(item))
            {
                var control = ItemControls[item];

                if (isAddedControl)
                {
                    control.Top = y;
                    control.Left = -control.Width;
                    VocomItemsPanel.Controls.Add(control);
                    control.SendToBack();
                    animation.GetItem(control).Left.StartAnimation(-control.Width, 0, 10);

                    // When it is the only row, the slide is stopped at once.
                    if (ItemControls.Count == 1)
                    {
                        animation.GetItem(control).StopAnimation();
                    }
                }
                else
                {
                    animation.GetItem(control).Top.StartAnimation(y, 10);
                }

                y += control.Height;
            }
        }

        /// <summary>
        /// The item leaves ItemControls first, so the next layout loop skips it. Its handlers are
        /// detached, and the row slides out to the left and is disposed when that animation ends.
        /// </summary>
        private void RemoveControlStartAnimation(VocomUpdateItem item)
        {
            if (ItemControls.ContainsKey(item))
            {
                var control = ItemControls[item];

                control.SendToBack();
                control.MouseDown -= VocomItemsMouseDown;
                control.MouseMove -= VocomItemsMouseMove;
                control.MouseUp -= VocomItemsMouseUp;

                ItemControls.Remove(item);

                var aimation = animation.GetItem(control, false);
                if (aimation != null)
                {
                    aimation.Left.StartAnimation(-control.Width, 10);
                    aimation.DisposeWhenFinished();
                }
            }
        }

        /// <summary>
        /// Suspends layout for the whole form tree now; the matching resume happens in
        /// CalculateDimensionsInt, which runs later on the UI thread.
        /// </summary>
        private void CalculateDimensions()
        {
            if (!calculateDimensions)
            {
                if (ParentForm == null)
                {
                    return;
                }

                SuspendLayoutAll(ParentForm);

                calculateDimensions = true;
                Task.Run(() => Invoke(new Action(CalculateDimensionsInt)));
            }
        }

        /// <summary>
        /// Returns early if a previous queued call already ran the pass.
        /// </summary>
        private void CalculateDimensionsInt()
        {
            if (!calculateDimensions)
            {
                return;
            }

            calculateDimensions = false;

            // Rows still sliding out remain in VocomItemsPanel.Controls and count here; the panel
            // is never shorter than its viewport, and the zero scroll then re-clamps the offset.
            int vocomHeight = 0;
            foreach (Control control in VocomItemsPanel.Controls)
            {
                vocomHeight += control.Height;
            }
            animation.GetItem(VocomItemsPanel).Height.SetValue(Math.Max(vocomHeight, VocomItemsScrollPanel.Height));
            VocomItemsScroll(0, true);

            // Right column: headline, then the measured message, then the reminder panel.
            int rightHeight = 0;

            rightHeight += HeadlineLabel.Height;
            CalculateLabel(UpdateLabel, ref rightHeight);

            rightHeight += SetReminderPanel.Height;


            Size pSize = ParentForm.Size;

            // Example: rows 300 high, parent 900 high, border 36, right column 221: Min(300, 300 -
            // 36) = 264, Max(264, 221) = 264, so the height is 300. With a parent 1200 wide and
            // Width 680, the position is (508, 588).
            int notifyHeight = Math.Max(Math.Min(vocomHeight, pSize.Height / 3 - borderHeight), rightHeight) + borderHeight;
            Point notifyPos = new Point(pSize.Width - Width - 12, pSize.Height - notifyHeight - 12);
            // For a new show, the box jumps off the right edge at its target Y and then slides
            // left into place.
            if (showPending)
            {
                showPending = false;

                AnimatedNotificationControl.StopAnimation();

                AnimatedNotificationControl.Left.SetValue(pSize.Width);
                AnimatedNotificationControl.Top.SetValue(notifyPos.Y);

                AnimatedNotificationControl.Left.StartAnimation(notifyPos.X, 5);
            }

            AnimatedNotificationControl.Top.StartAnimation(notifyPos.Y, 5);
            AnimatedNotificationControl.Height.StartAnimation(notifyHeight, 5);


            ResumeLayoutAll(ParentForm);
        }

        /// <summary>
        /// Places the label at the running height and sizes it to its wrapped text: the measure
        /// uses the label width minus 8, and 24 is added to the measured height.
        /// </summary>
        private void CalculateLabel(Label updateLabel, ref int rightHeight)
        {
            updateLabel.Top = rightHeight;

            int correctHeight = (int)graphics.MeasureString(updateLabel.Text, updateLabel.Font, updateLabel.Width - 8, StringFormat.GenericTypographic).Height + 24;
            updateLabel.Height = correctHeight;

            rightHeight += correctHeight;
        }




        private void SuspendLayoutAll(Control control)
        {
            control.SuspendLayout();

            foreach (Control subControl in control.Controls)
            {
                SuspendLayoutAll(subControl);
            }
        }

        /// <summary>
        /// Children resume first, and each control then resumes with a layout pass.
        /// </summary>
        private void ResumeLayoutAll(Control control)
        {
            foreach (Control subControl in control.Controls)
            {
                ResumeLayoutAll(subControl);
            }

            control.ResumeLayout(true);
        }




        /// <summary>
        /// Removals run before additions; a cleared collection (Reset, which names no old items)
        /// removes every row. Every remaining item is then laid out again in sorted order: new ones
        /// slide in, existing ones move to their new Top. With no event args, no item counts as
        /// new.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e != null && e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var item in new List<VocomUpdateItem>(ItemControls.Keys))
                {
                    RemoveControlStartAnimation(item);
                }
            }
            if (e != null && e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    RemoveControlStartAnimation((VocomUpdateItem)item);
                }
            }
            if (e != null && e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    AddControl((VocomUpdateItem)item);
                }
            }

            int y = 0;
            foreach (var item in ItemControls.Keys)
            {
                StartAnimation(item, e != null && e.NewItems != null ? e.NewItems.Contains(item) : false, ref y);
            }

            CalculateDimensions();
        }

        /// <summary>
        /// While the box is meant to be visible, the parent form is shown and brought to front as
        /// the animation starts.
        /// </summary>
        private void AnimationStarted(object sender, EventArgs e)
        {
            CalculateDimensions();

            if (formVisible && ParentForm != null)
            {
                ParentForm.Visible = true;
                ParentForm.BringToFront();
            }
        }

        /// <summary>
        /// Passes the screen point of this control's top-right corner when shown, or an empty Point
        /// when hidden.
        /// </summary>
        private void AnimationStopped(object sender, EventArgs e)
        {
            CalculateDimensions();

            if (!formVisible && ParentForm != null)
            {
                ParentForm.Visible = false;
            }

            if (formVisible)
            {
                UpdateFormInteraction.SetBottomRightLocation(PointToScreen(new Point(Width, 0)));
            }
            else
            {
                UpdateFormInteraction.SetBottomRightLocation(new Point());
            }
        }

        private void AnimationListChanged(object sender, EventArgs e)
        {
            CalculateDimensions();
        }

        private void UpdateLabel_TextChanged(object sender, EventArgs e)
        {
            CalculateDimensions();
        }

        private void UpdateLabel_VisibleChanged(object sender, EventArgs e)
        {
            CalculateDimensions();
        }

        /// <summary>
        /// Chains the buttons left to right with 12 px gaps, starting from the 15-minute button;
        /// with 108-px buttons from 0 they land at 120, 240 and 360.
        /// </summary>
        private void SetReminderButton_AutoSizeChanged(object sender, EventArgs e)
        {
            SetReminder30Button.Left = SetReminder15Button.Left + SetReminder15Button.Width + 12;
            SetReminder60Button.Left = SetReminder30Button.Left + SetReminder30Button.Width + 12;
            SetReminder120Button.Left = SetReminder60Button.Left + SetReminder60Button.Width + 12;
        }

        /// <summary>
        /// Maps the clicked button to its minutes; any other sender raises nothing.
        /// </summary>
        private void SetReminderButton_Click(object sender, EventArgs e)
        {
            if (sender == SetReminder15Button)
            {
                OnReminderButtonClicked(15);
            }
            else if (sender == SetReminder30Button)
            {
                OnReminderButtonClicked(30);
            }
            else if (sender == SetReminder60Button)
            {
                OnReminderButtonClicked(60);
            }
            else if (sender == SetReminder120Button)
            {
                OnReminderButtonClicked(120);
            }
        }

        /// <summary>
        /// Only the left button starts a drag.
        /// </summary>
        private void VocomItemsMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mouseDragActive = true;
                mouseDragY = e.Y;
            }
        }

        /// <summary>
        /// Applies the offset from the press point, without animation.
        /// </summary>
        private void VocomItemsMouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDragActive)
            {
                VocomItemsScroll(e.Y - mouseDragY, true);
            }
        }

        private void VocomItemsMouseUp(object sender, MouseEventArgs e)
        {
            mouseDragActive = false;
        }

        /// <summary>
        /// Scrolls by one row height (the first child's) in the wheel direction, or by half the
        /// delta when there are no rows. A Delta of 120 with 40-px rows moves the rows down 40, and
        /// the move is animated.
        /// </summary>
        private void VocomItemsMouseWheel(object sender, MouseEventArgs e)
        {
            VocomItemsScroll(VocomItemsPanel.Controls.Count == 0 ? e.Delta / 2 : VocomItemsPanel.Controls[0].Height * Math.Sign(e.Delta));
        }

        /// <summary>
        /// Clamps Top to the range from (viewport height - content height) up to 0, and uses 0 when
        /// the content fits. With a 363 viewport and 500 of content, the limit is -137.
        /// applyImmediately stops the animation at once.
        /// </summary>
        private void VocomItemsScroll(int delta, bool applyImmediately = false)
        {
            var animCtrl = animation.GetItem(VocomItemsPanel);

            int y = animCtrl.Top.GetValue() + delta;
            if (y > 0 || animCtrl.Height.GetValue() <= VocomItemsScrollPanel.Height)
            {
                y = 0;
            }
            else if (y < VocomItemsScrollPanel.Height - animCtrl.Height.GetValue())
            {
                y = VocomItemsScrollPanel.Height - animCtrl.Height.GetValue();
            }

            if (y != animCtrl.Top.GetValue())
            {
                animCtrl.Top.StartAnimation(y, 5);

                if (applyImmediately)
                {
                    animCtrl.StopAnimation();
                }
            }
        }
    }
}
