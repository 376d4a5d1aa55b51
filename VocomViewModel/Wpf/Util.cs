/*
 * Helpers for WPF views, in two groups. One group walks the visual tree with VisualTreeHelper,
 * either down from a parent in depth-first order or up through the parents. The other group
 * handles combo boxes whose items are ComboBoxItems that show converter text as Content and carry
 * the real value in Tag. Those items are built, read back and selected through that Tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VocomViewModel.Wpf
{
    public static class Util
    {
        /// <summary>
        /// Returns the first match in depth-first order, or null. With a non-empty childName, only
        /// a FrameworkElement with that Name counts as a match.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
                return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T)
                {
                    if (!string.IsNullOrEmpty(childName))
                    {
                        FrameworkElement frameworkElement = child as FrameworkElement;
                        if ((frameworkElement == null) || (frameworkElement.Name != childName)) continue;

                        foundChild = (T)child;
                        break;
                    }
                    foundChild = (T)child;
                    break;
                }
                else
                {
                    // A child that is not a T is searched through before the next sibling is
                    // looked at.
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null)
                        break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Lazy pre-order walk. A match is yielded before its own descendants, so matches nested
        /// inside matches are also returned.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }

        }

        /// <summary>
        /// Stops the lazy walk at the first hit, the topmost match in pre-order, or returns null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            return FindVisualChildren<T>(depObj).FirstOrDefault();
        }

        public static Window FindParentOrActiveOrMainWindow(DependencyObject depObj)
        {
            Window win = FindParent<Window>(depObj);
            if (win == null)
            {
                // With no Window above depObj, this falls back to the active window, or else the
                // first open one. It needs Application.Current to be set.
                win = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive) ?? Application.Current.Windows.OfType<Window>().FirstOrDefault();
            }
            return win;
        }

        public static ScrollViewer FindParentScrollViewer(DependencyObject depObj)
        {
            return FindParent<ScrollViewer>(depObj);
        }

        public static T FindParent<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (null == depObj) return null;


            // The walk starts at the parent, so depObj itself is never returned even when it is a
            // T.
            for (DependencyObject parent = VisualTreeHelper.GetParent(depObj); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is T) return parent as T;
            }

            return null;
        }

        public static void InitTaggedComboBoxItems<T>(ComboBox comboBox, Func<T, string> converter, IEnumerable<T> values)
        {
            // An already filled combo box is left alone, so repeated calls do not add duplicate
            // items.
            if (comboBox.Items.Count == 0)
            {
                AddTaggedComboBoxItems(comboBox, converter, values);
            }
        }

        public static void AddTaggedComboBoxItems<T>(ComboBox comboBox, Func<T, string> converter, IEnumerable<T> values)
        {
            foreach (var value in values)
            {
                comboBox.Items.Add(CreateTaggedComboBoxItem(converter, value));
            }
        }

        public static ComboBoxItem CreateTaggedComboBoxItem<T>(Func<T, string> converter, T value)
        {
            return new ComboBoxItem() { Content = converter(value), Tag = value };
        }

        public static bool GetTaggedComboBoxSelectedItemTag<T>(object comboBox, out T value) where T : struct
        {
            object obj = GetTaggedComboBoxSelectedItemTag(comboBox);
            value = obj is T ? (T)obj : default(T);
            // Returns true whenever the selected item has a non-null Tag, even if that Tag is not
            // a T. For example, a string Tag with T = int gives true and value 0.
            return obj != null;
        }

        public static object GetTaggedComboBoxSelectedItemTag(object comboBox)
        {
            // Null when the argument is not a ComboBox, when nothing is selected, or when the
            // selected item is not a ComboBoxItem.
            return (comboBox as ComboBox)?.SelectedItem is ComboBoxItem cbi ? cbi.Tag : null;
        }

        public static bool SelectTaggedComboBoxItem<T>(ComboBox comboBox, T tag)
        {
            bool selected = false;

            if (comboBox != null && tag != null)

            {
                foreach (var item in comboBox.Items)
                {
                    object itemTag = (item as ComboBoxItem)?.Tag;
                    // For boxed value types, Equals needs the same type, so an int tag 3 does not
                    // match a long Tag 3. When nothing matches, the selection stays unchanged and
                    // false is returned.
                    if (tag.Equals(itemTag))
                    {
                        comboBox.SelectedItem = item;

                        selected = true;
                        break;
                    }
                }
            }

            return selected;
        }
    }
}
