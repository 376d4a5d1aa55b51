/*
 * Holds the state of one device update view and exposes two commands for it. Back is always
 * enabled; on the dispatcher given at construction, it asks the main window, if that is a Vocom2,
 * to go to the previous menu. Start runs the action supplied by the caller and is enabled only
 * while CanUpdate is true. Package validity is derived from the version text and the firmware
 * flags.
 */
using System;
using System.Windows.Threading;
using System.Windows;
using VCIConfig.LangResources;
using LorreLor.Settings;
using VocomViewModel.Wpf;
using System.Windows.Input;

namespace VCIConfig.UserControls
{
    public class UpdateInfoItem
    {
        private readonly Dispatcher m_dDispatcher;

        public string SerialNumber { get; set; } = string.Empty;
        public string UpdatePackage { get; set; } = string.Empty;
        public string UpdatePackageName { get; set; } = string.Empty;
        public string UpdatePackageVersion { get; set; } = string.Empty;

        public bool HasDevice { get; set; }
        public bool CanExecute { get; set; }
        public bool CanUpdate { get; set; }
        public bool IsDongleDevice { get; set; }
        public bool IsSecureFirmwareInstalled { get; set; }
        public bool IsSecureFirmwareUpdatePackage { get; set; }
        /// <summary>
        /// A package counts as valid as soon as its version string is non-empty.
        /// </summary>
        public bool IsUpdatePackageValid { get { return !string.IsNullOrEmpty(UpdatePackageVersion); } }
        /// <summary>
        /// A valid package also fits the device when the device is a dongle or the package is not
        /// secure firmware; for example, a secure-firmware package on a non-dongle device gives
        /// false.
        /// </summary>
        public bool IsUpdatePackageValidForDevice { get { return (IsUpdatePackageValid && (IsDongleDevice || !IsSecureFirmwareUpdatePackage)); } }
        public string UpdatePackageErrorMessage { get; set; }
        public ICommand BackCommand { get; private set; }
        public ICommand StartCommand { get; private set; }

        public UpdateInfoItem(Action<object> _actionExecuteMethod, Dispatcher _dDispatcher)
        {
            m_dDispatcher = _dDispatcher;
            BackCommand = new RelayCommand(ExecuteBackCommand, CanExecuteBackCommand);
            StartCommand = new RelayCommand(_actionExecuteMethod, CanExecuteStartCommand);
        }

        private bool CanExecuteBackCommand(object parameter)
        {
            return true;
        }

        private void ExecuteBackCommand(object parameter)
        {
            m_dDispatcher.BeginInvoke((Action)(() =>
            {
                (Application.Current?.MainWindow as Vocom2)?.PreviousMenuClick(null, null);
            }));
        }

        private bool CanExecuteStartCommand(object parameter)
        {
            // CanUpdate is read on every query, so the Start command's enabled state follows the
            // last value set.
            return CanUpdate;
        }
    }
}
