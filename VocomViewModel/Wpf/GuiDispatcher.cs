using System.Windows.Threading;

namespace VocomViewModel.Wpf
{
    /// <summary>
    /// The dispatcher of the configurator's GUI thread.
    /// </summary>
    public static class GuiDispatcher
    {
        public static Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// Called on the GUI thread before any view model is built; from then on the property-change
        /// base classes dispatch to this thread.
        /// </summary>
        public static void Init()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;
            INotifyPropertyChangedImpl.GuiContext = new DispatcherSynchronizationContext(Dispatcher);
        }
    }
}
