/*
 * Shows a modal wait window that stays open until a given Task finishes. WaitDialogItem carries
 * the task with the bindable texts and progress, and its ShowDialog dims the main window while the
 * dialog runs. WaitDialog binds to the item, awaits the task once loaded and then closes itself,
 * while OnClosing refuses every close before the task completes.
 */
using Generics.Utils;
using VocomViewModel;
using System.Threading.Tasks;
using System.Windows;
using VCIConfig.LangResources;

namespace VCIConfig.Dialogs
{
    /// <summary>
    /// Bindable state for one wait; Task is fixed at construction, and each setter raises a change
    /// even when the value is the same.
    /// </summary>
    public class WaitDialogItem : INotifyPropertyChangedImpl
    {
        public WaitDialogItem(Task task)
        {
            Task = task;
        }

        public Task Task { get; }

        string _title = string.Empty;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                NotifyPropertyChanged(nameof(Title));
            }
        }

        string _information = string.Empty;
        public string Information
        {
            get
            {
                return _information;
            }
            set
            {
                _information = value;
                NotifyPropertyChanged(nameof(Information));
            }
        }

        int _progressValue = 0;
        public int ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
                NotifyPropertyChanged(nameof(ProgressValue));
            }
        }

        string _progressInfo = string.Empty;
        public string ProgressInfo
        {
            get
            {
                return _progressInfo;
            }
            set
            {
                _progressInfo = value;
                NotifyPropertyChanged(nameof(ProgressInfo));
            }
        }

        /// <summary>
        /// Dims the main window to 0.45 opacity while the modal dialog runs; the finally restores
        /// full opacity even when ShowDialog throws.
        /// </summary>
        public bool? ShowDialog(Window owner)
        {
            try
            {
                GetMainWindow(owner).Opacity = 0.45;
                return new WaitDialog(this) { Owner = owner }.ShowDialog();
            }
            finally
            {
                GetMainWindow(owner).Opacity = 1.0;
            }
        }

        /// <summary>
        /// A Vocom2 owner yields its MainWindow, or the owner itself when that is null; any other
        /// owner is returned unchanged.
        /// </summary>
        private UIElement GetMainWindow(UIElement owner)
        {
            return (owner as Vocom2)?.MainWindow ?? owner;
        }
    }

    public partial class WaitDialog : Window
    {
        readonly WaitDialogItem mOperationItem;

        public WaitDialog(WaitDialogItem operationItem)
        {
            this.mOperationItem = operationItem;
            this.DataContext = operationItem;

            this.Loaded += Window_Loaded;
            this.InitializeComponent();
        }

        /// <summary>
        /// The await resumes on the UI thread, where Close must run.
        /// </summary>
        private async void Window_Loaded(object sender, System.EventArgs e)
        {
            // WhenAny does not rethrow, so the dialog closes also when the task faults or is
            // cancelled; the task keeps its exception for its owner.
            await Task.WhenAny(this.mOperationItem.Task);

            // The task has completed by now, so OnClosing lets this close through.
            this.Close();
        }

        /// <summary>
        /// Checked on every close request, so the user cannot close the window early either.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Any unfinished task blocks closing, also one of an async method, which stays
            // WaitingForActivation while it works.
            if (this.mOperationItem?.Task?.IsCompleted == false)
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }
    }
}
