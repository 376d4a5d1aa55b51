using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace VocomViewModel.Wpf
{
    public static class WindowHelper
    {
        // Constants for WM_SYSCOMMAND, is a part of Win32 API, need to differentiate WM_CLOSE and ALT+F4.
        private const int WM_SYSCOMMAND = 0x0112;

        private const int SC_CLOSE = 0xF060;

        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out System.Drawing.Point point);

        private const byte VK_END = 0x23;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        /// <summary>
        /// Presses and releases the End key, which moves the caret of the focused box to its end
        /// (a PasswordBox has no property for that).
        /// </summary>
        public static void SendMoveCursorEnd()
        {
            keybd_event(VK_END, 0, 0, UIntPtr.Zero);
            keybd_event(VK_END, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }

        public static IntPtr GetWindowHandle(Window window)
        {
            return new WindowInteropHelper(window).Handle;
        }

        /// <summary>
        /// Pushes bound values of the focused element to their sources now, as a lost-focus binding
        /// would. Only properties with a locally set value are checked. Does nothing when focus is
        /// not on a FrameworkElement.
        /// </summary>
        public static void TriggerLostFocusBinding()
        {
            UIElement focusedElement = Keyboard.FocusedElement as UIElement;

            if ((null == focusedElement) || (null == (focusedElement as FrameworkElement)))
                return;

            // Get the element with keyboard focus.
            FrameworkElement fe = focusedElement as FrameworkElement;

            // Update the binding source.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(fe, new Attribute[] { new PropertyFilterAttribute(PropertyFilterOptions.SetValues) }))
            {
                DependencyPropertyDescriptor dependencyProperty = DependencyPropertyDescriptor.FromProperty(property);
                if (null != dependencyProperty && null != dependencyProperty.DependencyProperty)
                {
                    BindingExpression bindingExpression = fe.GetBindingExpression(dependencyProperty.DependencyProperty);

                    if (null != bindingExpression) bindingExpression.UpdateSource();
                }
            }
        }

        /// <summary>
        /// Walks logical Parent links up to the enclosing Window; where they end before one, as
        /// inside a template, the Window hosting the last element reached is taken. Returns null
        /// when no Window is found.
        /// </summary>
        public static Window FindTopLevelControl(FrameworkElement control)
        {
            if (control is Window win) return win;

            try
            {
                while (control?.Parent is FrameworkElement)
                {
                    control = control.Parent as FrameworkElement;
                    if (control is Window window) return window;
                }
            }
            catch (Exception)
            {
            }

            return control == null ? null : Window.GetWindow(control);
        }

        public static void SendCloseWindowX(FrameworkElement control)
        {
            GetCursorPos(out System.Drawing.Point mousePosition);
            // WM_SYSCOMMAND carries the cursor position with y in the high word and x in the low
            // word. For example, x=100 and y=50 give 0x00320064. A negative x keeps to its word.
            IntPtr screenPoint = (IntPtr)(mousePosition.Y << 16 | (mousePosition.X & 0xFFFF));
            SendMessage(GetWindowHandle(FindTopLevelControl(control)), WM_SYSCOMMAND, (IntPtr)SC_CLOSE, screenPoint);
        }

        public static void SendCloseWindowAltF4(FrameworkElement control)
        {
            // A zero lParam marks this close as not coming from the mouse, which sets it apart
            // from the close-button variant above.
            SendMessage(GetWindowHandle(FindTopLevelControl(control)), WM_SYSCOMMAND, (IntPtr)SC_CLOSE, IntPtr.Zero);
        }
    }
}
