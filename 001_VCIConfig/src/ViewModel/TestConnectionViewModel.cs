/*
 * Drives the connector test view. A run starts by setting one of two mutually exclusive testing
 * flags and marking entries as Testing. It stops by turning entries still Testing into Success or
 * Cancelled and clearing selection. Pin background colours come from a priority-ordered stack of
 * item view models, which SetObdColors rebuilds whenever UpdateVoltage reports pin voltages.
 * ColorStack is also the lock shared with Dispose, and the isDisposing and disposed flags make the
 * colour, item and command-refresh paths return early once disposal begins. Item replacement and
 * command refresh are posted to the GUI dispatcher instead of running on the caller's thread.
 */
using GuiDispatcher = VocomViewModel.Wpf.GuiDispatcher;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using VocomViewModel;
using VCIConfig.LangResources;

namespace VCIConfig.ViewModel
{
    internal class TestConnectionViewModel : Obd2ConnectorViewModel, IDisposable
    {
        /// <summary>
        /// Set at the very start of Dispose, before the disposed guard, so calls that arrive during
        /// disposal stop early.
        /// </summary>
        private bool isDisposing;
        private bool disposed;

        public ICommand StartCommand
        {
            get { return GetValue<ICommand>(); }
            set { SetValue(value); }
        }

        [ControlledBy(nameof(IsTestingOnce))]
        [ControlledBy(nameof(IsTestingContinuous))]
        public bool IsTesting { get { return IsTestingOnce || IsTestingContinuous; } }

        public bool IsTestingOnce
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsTestingContinuous
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<Obd2ConnectorItemViewModel> Items { get; }

        private TestConnectionController.Obd2ItemViewModels ViewModels { get; }

        /// <summary>
        /// Kept in descending Priority order, and the first entry that has a colour for a pin
        /// decides that pin. It is also the lock object for colour rebuilds and for Dispose.
        /// </summary>
        private List<Obd2ConnectorItemViewModel> ColorStack { get; } = new List<Obd2ConnectorItemViewModel>();

        public TestConnectionViewModel(TestConnectionController.Obd2ItemViewModels allViewModels, params Obd2ConnectorItemViewModel[] listedViewModels)
        {
            ViewModels = allViewModels;
            Items = new System.Collections.ObjectModel.ObservableCollection<Obd2ConnectorItemViewModel>(listedViewModels);
        }

        protected virtual void Dispose(bool disposing)
        {
            isDisposing = true;
            // Prevent multiple disposing
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed objects
                    lock (ColorStack)
                    {
                        // The stack is cleared under the same lock SetObdColors holds, so a
                        // rebuild already in progress finishes before the stack empties.
                        ColorStack.Clear();
                        Items.Clear();
                    }
                }
                // Indicate, that the instance has been disposed.
                disposed = true;
            }
        }

        public void Dispose()
        {
            // Dispose managed and free unmanaged objects
            this.Dispose(true);

            // Prevent GC Collection since we have already disposed this instance
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// items narrows which entries are marked Testing, and null means every entry in Items. The
        /// flags are set before Reset and the state changes, and command availability is refreshed
        /// last.
        /// </summary>
        public void SetViewStarted(bool continuous, IEnumerable<Obd2ConnectorItemViewModel> items = null)
        {
            this.IsTestingOnce = !continuous;
            this.IsTestingContinuous = continuous;
            this.Reset();
            foreach (var item in items ?? this.Items)
            {
                item.SetState(Obd2ConnectorItemViewModel.TrafficState.Testing);
            }
            InvalidateRequerySuggested();
        }

        public void SetViewStopped(bool cancelled, IEnumerable<Obd2ConnectorItemViewModel> items = null)
        {
            this.IsTestingOnce = false;
            this.IsTestingContinuous = false;
            // Only entries still in Testing get a final state, so entries that already reached
            // another state keep it.
            foreach (var item in (items ?? this.Items).Where(item => item.State == Obd2ConnectorItemViewModel.TrafficState.Testing))
            {
                item.SetState(cancelled ? Obd2ConnectorItemViewModel.TrafficState.Cancelled : Obd2ConnectorItemViewModel.TrafficState.Success);
            }
            // Selection is cleared across all of Items, not only across the given subset.
            foreach (var item in this.Items.Where(item => item.IsSelected))
            {
                item.IsSelected = false;
            }
            InvalidateRequerySuggested();
        }

        /// <summary>
        /// With reset set, the entry is removed without being reinserted, so its colours drop out
        /// of the result.
        /// </summary>
        public void SetObdColors(Obd2ConnectorItemViewModel viewModel, bool reset = false)
        {
            lock (ColorStack)
            {
                // Disposed or being disposed --> Get out NOW !!!
                if (this.isDisposing) { return; }

                // Removing first keeps each view model in the stack at most once, so repeated
                // calls move it instead of duplicating it.
                ColorStack.Remove(viewModel);
                if (!reset)
                {
                    bool inserted = false;
                    // The entry goes before the first entry whose Priority is not higher. With
                    // priorities 5, 3, 1, a new 3 lands at index 1, ahead of the existing 3. If no
                    // entry qualifies, it is appended.
                    for (int i = 0; i < ColorStack.Count; i++)
                    {
                        if (viewModel.Priority >= ColorStack[i].Priority)
                        {
                            ColorStack.Insert(i, viewModel);
                            inserted = true;
                            break;
                        }
                    }
                    if (!inserted)
                    {
                        ColorStack.Add(viewModel);
                    }
                }
                for (int index = 0; index < Pin.Count; index++)
                {
                    var pinModel = Pin[index];
                    // For each pin, this takes the colour of the highest-priority stacked entry
                    // that sets one for that pin, or 0 if none does. Every stacked entry's Pin
                    // needs at least Pin.Count entries for the index lookup.
                    pinModel.BackgroundColor = (PinColor)(ColorStack.FirstOrDefault(item => item.Pin[index].BackgroundColor != PinColor.None)?.Pin[index].BackgroundColor ?? 0);
                }
            }
        }

        public void UpdateVoltage(float voltagePin1, float voltagePin8, float voltagePin16)
        {
            // Pins 1 and 8 show Off only when both read 0. With pin 1 at 0 and pin 8 at 12.5, pin
            // 1 gets null and pin 8 gets "12.50 V". Pin 16 shows Off whenever it reads 0.
            SetVoltage(1, voltagePin1 == 0 ? (voltagePin8 > 0 ? null : Resources.ConnectionTestResult_Off) : $"{voltagePin1:0.00} V");
            SetVoltage(8, voltagePin8 == 0 ? (voltagePin1 > 0 ? null : Resources.ConnectionTestResult_Off) : $"{voltagePin8:0.00} V");
            SetVoltage(16, voltagePin16 == 0 ? Resources.ConnectionTestResult_Off : $"{voltagePin16:0.00} V");
            // A zero voltage removes that pin's entry from the colour stack, and any other value
            // reinserts it by priority.
            SetObdColors(this.ViewModels.OBD1, voltagePin1 == 0);
            SetObdColors(this.ViewModels.OBD8, voltagePin8 == 0);
            SetObdColors(this.ViewModels.OBD16, voltagePin16 == 0);
        }

        public void SetItem(int index, Obd2ConnectorItemViewModel item)
        {
            // Disposal is checked here and again inside the posted action, because the action runs
            // later and disposal may start in between.
            if (this.disposed || this.isDisposing) { return; }
            GuiDispatcher.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.disposed || this.isDisposing) { return; }
                // An out-of-range index is ignored, and replacing an entry with itself does
                // nothing. Otherwise the old entry is deselected before it leaves the list.
                if (index >= 0 && index < this.Items.Count)
                {
                    if (this.Items[index] != item)
                    {
                        this.Items[index].IsSelected = false;
                        this.Items[index] = item;
                    }
                }
            }));
        }

        public void InvalidateRequerySuggested()
        {
            if (this.isDisposing || this.disposed) { return; }
            // Posting through the GUI dispatcher lets this be called from any thread. WPF then
            // re-queries CanExecute on its commands.
            GuiDispatcher.Dispatcher.BeginInvoke(new Action(() =>
            {
                CommandManager.InvalidateRequerySuggested();
            }));
        }
    }
}
