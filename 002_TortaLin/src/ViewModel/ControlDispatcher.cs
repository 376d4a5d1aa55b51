using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TortaLin.ViewModel
{
    /// <summary>
    /// Runs actions on the thread that created the control, the tray's UI thread.
    /// </summary>
    internal class ControlDispatcher : IDispatcher
    {
        private readonly Control control;

        /// <summary>
        /// The control's handle is created here, on the UI thread, so calls from other threads can
        /// be marshalled before anything is shown.
        /// </summary>
        public ControlDispatcher(Control control)
        {
            this.control = control;
            _ = this.control.Handle;
        }

        public bool InvokeRequired => control.InvokeRequired;

        public object Invoke(Action action)
        {
            return control.Invoke(action);
        }

        public Task<object> InvokeAsync(Action action)
        {
            return Task<object>.Factory.FromAsync(control.BeginInvoke(action), control.EndInvoke);
        }
    }
}
