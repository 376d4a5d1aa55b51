/*
 * Builds and drives the navigation drawer. DrawerListViewModel keeps two ordered item lists, a
 * main menu and a system menu, filled by the Add methods, and each DrawerListItemViewModel holds
 * display settings plus chainable helpers for visibility, indentation and enabling. Sub-menus have
 * no nesting: a header owns the sub-menu items that directly follow it in the list, and
 * OpenSubMenu finds them by position. Opening the drawer hooks device and device-list change
 * handlers, collapses all sub-menus and derives which device-specific items are enabled; closing
 * unhooks them, and running a command closes the drawer first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using LorreLor.Data;
using VocomViewModel;
using VocomViewModel.Wpf;

namespace VCIConfig.ViewModel
{
    public class DrawerListItemViewModel : INotifyPropertyChangedDictionaryImpl
    {
        private const int RegularHeight = 40;

        private static readonly Thickness NormalMargin = new Thickness(10, 0, 50, 0);
        private static readonly Thickness IndentedMargin = new Thickness(36, 0, 40, 0);

        public Uri Icon { get; set; }
        public string Label { get; set; }
        public string ToolTip { get; set; }
        public Thickness Margin { get; set; } = NormalMargin;
        public int Height { get; set; } = RegularHeight;
        public ICommand Command { get; set; }

        public DrawerItemDelegate OnDrawerOpened { get; set; }
        public DrawerItemDelegate OnDrawerClosed { get; set; }

        public bool IsDeviceSpecific { get; set; }
        public bool IsExcluded { get; set; }

        public bool IsSeparator { get; set; }

        public bool IsSubMenuHeader { get; set; }
        public bool IsSubMenuItem { get; set; }

        public bool IsCombo { get; set; }
        public List<Object> ComboItems { get; set; }
        /// <summary>
        /// Command runs only when SetValue reports a change, so picking the same item again does
        /// nothing; AddComboList's initializer sets this before Command is assigned, so the initial
        /// selection runs no command.
        /// </summary>
        public object SelectedComboItem
        {
            get
            {
                return GetValue<object>();
            }
            set
            {
                if (SetValue(value))
                    Command?.Execute(value);
            }
        }

        public bool IsEnabled { get { return GetValue<bool>(); } set { SetValue(value); } }
        public Visibility Visibility { get { return GetValue<Visibility>(); } set { SetValue(value); } }
        public bool IsSubMenuOpen { get { return GetValue<bool>(); } set { SetValue(value); } }

        public DrawerListItemViewModel()
        {
            IsEnabled = true;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Walks the whole list in order: this header toggles, the sub-menu items right after it
        /// are shown or collapsed to match, and the first other item ends that run and has
        /// IsSubMenuOpen cleared. Every other header is closed and every other sub-item collapsed,
        /// so at most one sub-menu is open. Example: [H1, a, b, H2, c] with H1 open and H2 clicked
        /// closes H1, collapses a and b, opens H2 and shows c.
        /// </summary>
        public void OpenSubMenu(IEnumerable<DrawerListItemViewModel> itemViewModels)
        {
            bool matched = false;
            foreach (var itemViewModel in itemViewModels)
            {
                if (itemViewModel == this)
                {
                    matched = true;
                    IsSubMenuOpen = !IsSubMenuOpen;
                }
                else if (matched)
                {
                    if (itemViewModel.IsSubMenuItem)
                        itemViewModel.Collapse(!IsSubMenuOpen);
                    else
                    {
                        matched = false;
                        itemViewModel.IsSubMenuOpen = false;
                    }
                }
                else
                {
                    if (itemViewModel.IsSubMenuHeader)
                        itemViewModel.IsSubMenuOpen = false;
                    else if (itemViewModel.IsSubMenuItem)
                        itemViewModel.Collapse();
                }
            }
        }

        /// <summary>
        /// Excluded items keep their visibility; Collapse(false) shows the item.
        /// </summary>
        public DrawerListItemViewModel Collapse(bool value = true)
        {
            if (!IsExcluded)
                Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            return this;
        }

        public DrawerListItemViewModel Indent(bool value = true)
        {
            Margin = value ? IndentedMargin : NormalMargin;
            return this;
        }

        public DrawerListItemViewModel Disable(bool value = true)
        {
            return Enable(!value);
        }

        public DrawerListItemViewModel Enable(bool value = true)
        {
            if (!IsExcluded)
                IsEnabled = value;
            return this;
        }

        /// <summary>
        /// Collapses and disables before setting the flag because Collapse and Enable ignore
        /// excluded items; once excluded, later Collapse, Enable and CanExecute calls leave the
        /// item hidden in the state set here. With value false the item is still collapsed and is
        /// disabled only when canExecute is false; on an already excluded item only the flag
        /// changes.
        /// </summary>
        public DrawerListItemViewModel Exclude(bool value = true, bool canExecute = true)
        {
            Collapse();
            Disable(value || !canExecute);
            IsExcluded = value;
            return this;
        }
    }

    public class DrawerListViewModel : INotifyPropertyChangedDictionaryImpl
    {
        private readonly FrameworkMaster mFrameworkMaster;
        private readonly Action<MenuId> mMenuSelector;

        public List<DrawerListItemViewModel> MenuItems { get; } = new List<DrawerListItemViewModel>();
        public List<DrawerListItemViewModel> SystemMenuItems { get; } = new List<DrawerListItemViewModel>();

        public DrawerListViewModel(FrameworkMaster frameworkMaster, Action<MenuId> menuSelector)
        {
            mFrameworkMaster = frameworkMaster;
            mMenuSelector = menuSelector;
        }

        public bool IsOpen
        {
            get { return GetValue<bool>(); }
            set
            {
                // The open and close handlers run only on a real change, so setting the same value
                // twice does not hook the device handlers twice.
                if (SetValue(value))
                {
                    if (value)
                        OnDrawerOpened();
                    else
                        OnDrawerClosed();
                }
            }
        }

        public bool CanExecute
        {
            get { return GetValue<bool>(); }
            set
            {
                // Only device-specific items follow the device, and Enable leaves excluded ones
                // untouched; unchanged values do nothing, so items re-enable only when the value
                // actually flips.
                if (SetValue(value))
                {
                    foreach (var item in AllItems.Where(item => item.IsDeviceSpecific))
                        item.Enable(value);
                }
            }
        }

        private IEnumerable<DrawerListItemViewModel> AllItems => Enumerable.Concat(MenuItems, SystemMenuItems);

        private void OnDrawerOpened()
        {
            // Called with true here and with false and the same handler in OnDrawerClosed, so the
            // handlers are tied to the drawer being open.
            mFrameworkMaster?.SetDeviceChanged(OnDeviceOrListChanged, true);
            mFrameworkMaster?.SetDeviceListChanged(OnDeviceOrListChanged, true);

            foreach (var item in AllItems.Where(item => item.IsSubMenuHeader))
                item.IsSubMenuOpen = false;

            foreach (var item in AllItems.Where(item => item.IsSubMenuItem))
                item.Collapse();

            // Runs before the items' open callbacks so they see the current enabled states; it
            // reads the master's current device, so both must be present.
            OnDeviceChanged();

            foreach (var item in AllItems.Where(item => item.OnDrawerOpened != null))
                item.OnDrawerOpened(item);
        }

        private void OnDrawerClosed()
        {
            mFrameworkMaster?.SetDeviceChanged(OnDeviceOrListChanged, false);
            mFrameworkMaster?.SetDeviceListChanged(OnDeviceOrListChanged, false);

            foreach (var item in AllItems.Where(item => item.OnDrawerClosed != null))
                item.OnDrawerClosed(item);
        }

        private void OnDeviceOrListChanged(object sender, EventArgs e)
        {
            OnDeviceChanged();
        }

        private void OnDeviceChanged()
        {
            CanExecute = mFrameworkMaster.mVocom2DeviceGate.CurrentDevice.CanExecute;
        }

        public static Uri CreateIconUri(string iconFile)
        {
            // Builds a relative pack path into the assembly's Resources folder, e.g. menu.png
            // becomes /VCIConfig;component/Resources/menu.png.
            return new Uri("/VCIConfig;component/Resources/" + iconFile, UriKind.Relative);
        }

        /// <summary>
        /// New items start indented and collapsed when they are sub-menu items and disabled when
        /// device-specific, until CanExecute or a sub-menu toggle changes that. The wrapped command
        /// sets IsOpen to false before running the action, which also unhooks the device handlers.
        /// </summary>
        public void AddCommand(Action command, bool deviceSpecific, string icon, string label, string tooltip, bool subMenuItem = false, bool systemMenu = false, DrawerItemDelegate onOpen = null, DrawerItemDelegate onClose = null)
        {
            var viewModel = new DrawerListItemViewModel
            {
                Icon = CreateIconUri(icon),
                Command = new SimpleCommand(() =>
                {
                    IsOpen = false;
                    command?.Invoke();
                }),
                Label = label,
                ToolTip = tooltip,
                IsDeviceSpecific = deviceSpecific,
                IsSubMenuItem = subMenuItem,
                OnDrawerOpened = onOpen,
                OnDrawerClosed = onClose
            };

            (systemMenu ? SystemMenuItems : MenuItems).Add(viewModel.Indent(subMenuItem).Collapse(subMenuItem).Disable(deviceSpecific));
        }

        /// <summary>
        /// Routes the click through the menu selector given to the constructor, passing the
        /// captured menuId.
        /// </summary>
        public void AddCommand(MenuId menuId, bool deviceSpecific, string icon, string label, string tooltip, bool subMenuItem = false, bool systemMenu = false, DrawerItemDelegate onOpen = null, DrawerItemDelegate onClose = null)
        {
            AddCommand(() => { mMenuSelector?.Invoke(menuId); }, deviceSpecific, icon, label, tooltip, subMenuItem, systemMenu, onOpen, onClose);
        }

        /// <summary>
        /// Sub-menu commands always go to the main list, placed after their header so OpenSubMenu
        /// finds them by position.
        /// </summary>
        public void AddSubMenuCommand(Action command, bool deviceSpecific, string icon, string label, string tooltip, DrawerItemDelegate onOpen = null, DrawerItemDelegate onClose = null)
        {
            AddCommand(command, deviceSpecific, icon, label, tooltip, true, false, onOpen, onClose);
        }

        public void AddSubMenuCommand(MenuId menuId, bool deviceSpecific, string icon, string label, string tooltip, DrawerItemDelegate onOpen = null, DrawerItemDelegate onClose = null)
        {
            AddCommand(menuId, deviceSpecific, icon, label, tooltip, true, false, onOpen, onClose);
        }

        /// <summary>
        /// itemViewModels is enumerated on each click rather than now, so a live list such as
        /// MenuItems also covers items added after the header; headers are neither device-specific
        /// nor collapsed.
        /// </summary>
        public void AddSubMenuHeader(string icon, string label, IEnumerable<DrawerListItemViewModel> itemViewModels)
        {
            var viewModel = new DrawerListItemViewModel()
            {
                IsSubMenuHeader = true,
                Icon = CreateIconUri(icon),
                Label = label,
            };

            viewModel.Command = new SimpleCommand(() => { viewModel.OpenSubMenu(itemViewModels); });

            MenuItems.Add(viewModel);
        }

        public void AddSeparator(bool systemMenu = false)
        {
            // Separators are added disabled with a reduced height and are never device-specific,
            // so CanExecute leaves them alone.
            var viewModel = new DrawerListItemViewModel
            {
                IsSeparator = true,
                IsEnabled = false,
                Height = 20
            };

            (systemMenu ? SystemMenuItems : MenuItems).Add(viewModel);
        }

        /// <summary>
        /// The items are copied into a new list, so later changes to the source sequence do not
        /// reach the combo; combos always go to the main list and do not follow CanExecute.
        /// </summary>
        public void AddComboList<T>(Action<T> comboItemSelectedCommand, string icon, string tooltip, T selectedItem, IEnumerable<T> items) where T : class
        {
            var viewModel = new DrawerListItemViewModel()
            {
                IsCombo = true,
                Icon = CreateIconUri(icon),
                ToolTip = tooltip,
                ComboItems = new List<Object>(items),
                SelectedComboItem = selectedItem,
                Command = new DelegateCommand<T>(comboItemSelectedCommand)
            };
            MenuItems.Add(viewModel);
        }
    }
}
