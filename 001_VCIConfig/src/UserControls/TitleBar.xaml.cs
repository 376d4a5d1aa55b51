/*
 * Acts as a window's custom title bar. When placed in the visual tree it looks up its top-level
 * window, and its handlers minimize, maximize or restore, close, and drag that window. A
 * double-click toggles maximize. Dragging a maximized window restores it and places it so the
 * cursor keeps its relative spot along the bar. The handlers use mWindow directly, so they depend
 * on the parent lookup having found a window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using VocomViewModel.Wpf;

using WindowsConst = System.Windows.Forms;
using GUtils = Generics.Utils;

namespace VCIConfig.UserControls
{
    public partial class TitleBar : Grid
    {
        private Window mWindow;
        /// <summary>
        /// Set by a double-click that toggled the window state, so a move with the button still
        /// down does not restore and drag the window; each new press clears it.
        /// </summary>
        private bool mfDontMove;

        public TitleBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to false; changes are routed to the virtual OnIsIconVisibleChanged, which does
        /// nothing here so derived classes can react.
        /// </summary>
        public static readonly DependencyProperty IsIconVisibleProperty = DependencyProperty.Register(
            "IsIconVisible",
            typeof(bool),
            typeof(TitleBar),
            new PropertyMetadata(false, OnIsIconVisibleChanged));

        public bool IsIconVisible
        {
            get
            {
                return (bool)GetValue(IsIconVisibleProperty);
            }
            set
            {
                SetValue(IsIconVisibleProperty, value);
            }
        }

        #region property changed
        protected virtual void OnIsIconVisibleChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnIsIconVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TitleBar)?.OnIsIconVisibleChanged(e);
        }
        #endregion

        #region visibility changed
        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // Refreshed on every parent change so the handlers act on the window that currently
            // hosts the bar.
            mWindow = WindowHelper.FindTopLevelControl(this);
        }
        #endregion

        private void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            mWindow.WindowState = WindowState.Minimized;
        }

        private void MaximizeWindow(object sender, RoutedEventArgs e)
        {
            mWindow.WindowState = mWindow.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            WindowHelper.SendCloseWindowX(mWindow);
        }

        private void TitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            mfDontMove = false;

            // Handle left button only
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            // Handle double-click on title (ignore if maximize is not possible)
            if (e.ClickCount == 2 && mWindow.ResizeMode != ResizeMode.CanMinimize && mWindow.ResizeMode != ResizeMode.NoResize)
            {
                mfDontMove = true; // this is to prevent mouse move dragging if the user moves the mouse

                // Reached only when ResizeMode allows maximizing; with CanMinimize or NoResize a
                // double-click falls through to the drag below.
                if (mWindow.WindowState == WindowState.Normal)
                {
                    mWindow.WindowState = WindowState.Maximized;
                }
                else
                {
                    mWindow.WindowState = WindowState.Normal;
                }

                return;
            }

            // A maximized window is not dragged here; TitleBarMouseMove restores it first.
            if (mWindow.WindowState != WindowState.Maximized)
            {
                mWindow.DragMove();
            }
        }

        private void TitleBarMouseMove(object sender, MouseEventArgs e)
        {
            if (mWindow.WindowState == WindowState.Maximized)
            {
                if (e.LeftButton == MouseButtonState.Pressed && !mfDontMove)
                {
                    System.Drawing.Point pt = GUtils.ScreenUtil.MousePositionPixels;

                    WindowsConst.Screen scrNow = GUtils.ScreenUtil.FindCurrentScreen(pt);
                    // Cursor position across the current screen as a whole percent; for example,
                    // the cursor at 2880 on a screen starting at 1920 with width 1920 gives (960 *
                    // 100) / 1920 = 50.
                    int relativeMouseX = ((pt.X - scrNow.Bounds.Left) * 100) / scrNow.Bounds.Width;

                    mWindow.WindowState = WindowState.Normal;

                    double destAbsoluteMouseX = GUtils.ScreenUtil.HorizontalPixelsToPoints(pt.X);
                    // At 50 percent and a render width of 800 the offset is 400 points before
                    // clamping, so Left becomes the cursor's X in points minus 400.
                    double offsetX = (mWindow.RenderSize.Width * relativeMouseX / 100);

                    offsetX = System.Math.Max(offsetX, ButtonMaximize.RenderSize.Width); // the min. value is to prevent maximize button moves below the mouse
                    offsetX = System.Math.Min(offsetX, mWindow.RenderSize.Width - 4 * ButtonMaximize.RenderSize.Width); // max value is to prevent right shift of close button

                    mWindow.Left = destAbsoluteMouseX - offsetX;
                    // The restored window is put at the top edge of the screen the cursor is on,
                    // converted from pixels to points, before dragging continues.
                    mWindow.Top = GUtils.ScreenUtil.VerticalPixelsToPoints(scrNow.Bounds.Top);

                    mWindow.DragMove();
                }
            }
        }
    }
}
