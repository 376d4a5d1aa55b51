/*
 * Sets up a WPF application that installs process-wide exception and assembly-resolve hooks, then
 * uses AppLocker to allow only one running instance. A duplicate instance asks the existing one to
 * show itself and exits with code 0. Unhandled exceptions are logged and shown to the user.
 * AppDomain ones end the process with code 3, while dispatcher ones are marked handled.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace VCIConfig {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {

        /// <summary>
        /// A static constructor runs before any instance member, so both hooks are in place before
        /// OnStartup and before AssemblyRedirector has to resolve anything.
        /// </summary>
        static App() {
            AppDomain.CurrentDomain.UnhandledException += Application_AppDomainUnhandledException;
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyRedirector.AssemblyResolve;
        }

        protected override void OnStartup(StartupEventArgs e) {
            Logger.Info(
                $"VOCOM Configurator <ProcId {Process.GetCurrentProcess().Id}> starting up...",
                nameof(OnStartup)
            );
            
            if (AppLocker.TryLock() == false) {
                Logger.Info(
                    $"VOCOM Configurator <ProcId {Process.GetCurrentProcess().Id}> aborting... (another instance already running)",
                    nameof(OnStartup)
                );

                if (AppLocker.Show() == false) {
                    Logger.Warning("Other VOCOM Configurator failed to show!", nameof(OnStartup));
                }

                // Exit ends the process at once, so base.OnStartup never runs for the duplicate.
                Environment.Exit(0);
            }
            else {
                base.OnStartup(e);
            }
        }

        protected override void OnExit(ExitEventArgs e) {
            Logger.Info(
                $"VOCOM Configurator <ProcId {Process.GetCurrentProcess().Id}> shut down.",
                nameof(OnExit)
            );

            base.OnExit(e);
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            Logger.Exception("An unhandled Dispatcher exception just occurred.", e.Exception, nameof(Application_DispatcherUnhandledException));
            MessageBox.Show(UnwrapException("An unhandled exception just occurred:", e.Exception), "Vocom Configurator", MessageBoxButton.OK, MessageBoxImage.Warning);
            // Marking it handled keeps WPF from shutting the app down after the dialog.
            e.Handled = true;
        }

        private static void Application_AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            // ExceptionObject is typed as object, so a non-Exception value falls to the else
            // branch, which logs the event args instead.
            if (e?.ExceptionObject is Exception exception) {
                Logger.Exception("An unhandled AppDomain exception just occurred.", exception, nameof(Application_AppDomainUnhandledException));
                MessageBox.Show(UnwrapException("An unhandled exception just occurred:", exception), "Vocom Configurator", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else {
                Logger.Error($"An unhandled AppDomain exception just occurred.{Environment.NewLine}{e}", nameof(Application_AppDomainUnhandledException));
                MessageBox.Show("An unhandled exception just occurred.", "Vocom Configurator", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            Environment.Exit(3);
        }

        private static string UnwrapException(string message, Exception ex) {
            // Walks outermost to innermost: message "X" with A wrapping B gives "X", blank line,
            // "-> A", blank line, "-> B".
            for (; ex != null; ex = ex.InnerException) message += $"{Environment.NewLine}{Environment.NewLine}-> " + ex.Message;

            return message;
        }
    }
}
