/*
 * Serves as the main window's view model: it tracks whether preferences and device configuration
 * have unsaved or invalid edits, and turns the save and reboot commands into events that other
 * code handles. A save raises SaveConfiguration or SavePreferences with a fresh
 * SaveConfigurationEventArgs. It then reads Handled, Success and Message back to choose between an
 * error snackbar and clearing the dirty state. Errors go to a snackbar the view assigns, while
 * info messages are queued through the GUI dispatcher. The static builders format message text
 * with an optional numeric result suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using BRIVEFEN.Network;
using MaterialDesignThemes.Wpf;
using VCIConfig.LangResources;
using LorreLor;
using LorreLor.Data;
using VocomViewModel;
using VocomViewModel.Wpf;

namespace VCIConfig.ViewModel
{
	public class MainWindowViewModel : INotifyPropertyChangedDictionaryImpl
	{
		public DrawerListViewModel Drawer { get; }

		public ISnackbarMessageQueue InfoSnackbarMessageQueue { get; private set; }

		public Snackbar ErrorSnackbar { get; set; }

		public SnackbarMessage ErrorSnackbarMessageField { get; set; }

		public string InstallerVersion { get; private set; }

		public bool IsPreferencesDirty { get; private set; }

		public bool IsPreferencesValid { get; private set; } = true;

		public bool IsPreferencesDirtyAndValid => IsPreferencesDirty && IsPreferencesValid;

		public void ResetPreferencesDirty()
		{
			SetPreferencesDirty(isDirty: false, isValid: true);
		}
		/// <summary>
		/// All three properties are announced, including the combined one, because
		/// IsPreferencesDirtyAndValid is computed and has no setter that could announce its own
		/// change.
		/// </summary>
		public void SetPreferencesDirty(bool isDirty, bool isValid)
		{
			Logger.Debug($"SetPreferencesDirty(isDirty: {isDirty}, isValid: {isValid})");
			IsPreferencesDirty = isDirty;
			IsPreferencesValid = isValid;
			NotifyPropertyChanged("IsPreferencesDirty");
			NotifyPropertyChanged("IsPreferencesValid");
			NotifyPropertyChanged("IsPreferencesDirtyAndValid");
		}

		public bool IsConfigurationDirty { get; private set; }

		public bool IsConfigurationValid { get; private set; } = true;

		public bool IsConfigurationDirtyAndValid => IsConfigurationDirty && IsConfigurationValid;

		public void ResetConfigurationDirty()
		{
			SetConfigurationDirty(isDirty: false, isValid: true);
		}
		/// <summary>
		/// Mirrors SetPreferencesDirty for the configuration flags; the combined property is
		/// refreshed only by the third notification.
		/// </summary>
		public void SetConfigurationDirty(bool isDirty, bool isValid)
		{
			Logger.Debug($"SetConfigurationDirty(isDirty: {isDirty}, isValid: {isValid})");
			IsConfigurationDirty = isDirty;
			IsConfigurationValid = isValid;
			NotifyPropertyChanged("IsConfigurationDirty");
			NotifyPropertyChanged("IsConfigurationValid");
			NotifyPropertyChanged("IsConfigurationDirtyAndValid");
		}

		public bool IsRebootRequired
		{
			get
			{
				return GetValue<bool>();
			}
			set
			{
				SetValue(value);
			}
		}

		public MenuId CurrentMenuID
		{
			get
			{
				return GetValue<MenuId>();
			}
			set
			{
				SetValue(value);
			}
		}

		public SimpleCommand SaveCommand { get; }

		public SimpleCommand SavePreferencesCommand { get; }

        public event EventHandler<SaveConfigurationEventArgs> SaveConfiguration;

		public event EventHandler<SaveConfigurationEventArgs> SavePreferences;

		public event EventHandler RebootRequested;
		
		private readonly INetwork m_iNetwork = new NetworkInfos();

		public MainWindowViewModel(DrawerListViewModel drawer)
		{
			Drawer = drawer;
			SaveCommand = new SimpleCommand(SaveConfigurationChanges);
			SavePreferencesCommand = new SimpleCommand(SavePreferencesChanges);
			InfoSnackbarMessageQueue = new SnackbarMessageQueue();
			InstallerVersion = AssemblyAttributesViewModel.GetInstallerVersion();
		}

		/// <summary>
		/// A handler reports that it did the work by setting Handled. With no subscriber, Handled
		/// stays false and the user sees "Nothing saved.". Success starts true, so a handler only
		/// has to set it on failure. Dirty state is cleared only after a save that was handled and
		/// succeeded.
		/// </summary>
		private void SaveConfigurationChanges()
		{
			Logger.Debug("Saving configuration to device...");
			SaveConfigurationEventArgs args = new SaveConfigurationEventArgs();
			SaveConfiguration?.Invoke(this, args);
			if (!args.Handled)
			{
				ErrorSnackbarMessage("Nothing saved.");
				return;
			}
			if (!args.Success)
			{
				ErrorSnackbarMessage(args.Message);
				return;
			}
			ResetConfigurationDirty();
			InfoSnackbarMessage(args.Message);
		}

		/// <summary>
		/// Unlike the configuration save, a failure is also logged as a warning and its
		/// LocateApiResult is appended to the shown text. Success clears the dirty state without
		/// any info message.
		/// </summary>
		private void SavePreferencesChanges()
		{
			Logger.Debug("Saving preferences...");
			SaveConfigurationEventArgs args = new SaveConfigurationEventArgs();
			SavePreferences?.Invoke(this, args);
			if (!args.Handled)
			{
				ErrorSnackbarMessage("Nothing saved.");
				return;
			}
			if (!args.Success)
			{
				Logger.Warning(args.Message);
				ErrorSnackbarMessage(args.Message, args.Result);
				return;
			}
			ResetPreferencesDirty();
		}

		/// <summary>
		/// Always logs. The text is shown only when both the snackbar and its message field have
		/// been assigned; otherwise nothing is displayed. Runs on the calling thread, unlike
		/// InfoSnackbarMessage.
		/// </summary>
		public void ErrorSnackbarMessage(string _strMessage, [CallerMemberName] string callerName = null)
		{
			Logger.Warning("[ErrorSnackbarMessage]  " + _strMessage, callerName);
			if (ErrorSnackbar != null && ErrorSnackbarMessageField != null)
			{
				ErrorSnackbarMessageField.Content = _strMessage;
				ErrorSnackbar.IsActive = true;
			}
		}

		/// <summary>
		/// callerName is passed on explicitly, so the log names the original caller rather than
		/// this overload.
		/// </summary>
		public void ErrorSnackbarMessage(string message, ConfigApiResult result, [CallerMemberName] string callerName = null)
		{
			ErrorSnackbarMessage(BuildErrorMessage(message, result), callerName);
		}

		public void ErrorSnackbarMessage(string message, LocateApiResult result, [CallerMemberName] string callerName = null)
		{
			ErrorSnackbarMessage(BuildErrorMessage(message, result), callerName);
		}

		public void InfoSnackbarMessage(string _strMessage, [CallerMemberName] string callerName = null)
		{
			Logger.Info("[InfoSnackbarMessage]  " + _strMessage, callerName);
			// Enqueuing is marshalled asynchronously onto the GUI dispatcher, so the message may
			// appear only after this call returns.
			GuiDispatcher.Dispatcher.BeginInvoke(new Action(delegate
			{
				InfoSnackbarMessageQueue?.Enqueue(_strMessage);
			}));
		}

		public List<NetworkData> GetAvailableNetworks()
		{
			return m_iNetwork.GetAllWirelessNetworks();
		}

		/// <summary>
		/// Only raises RebootRequested; with no subscriber nothing happens.
		/// </summary>
		public void RebootDevice()
		{
			Logger.Debug("Rebooting device...");
			RebootRequested?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// ConfigApiResult.Success counts as no error and gets no suffix; for LocateApiResult the
		/// zero value plays that role.
		/// </summary>
		public static string BuildErrorMessage(string message, ConfigApiResult result)
		{
			return BuildErrorMessage(message, result, ConfigApiResult.Success);
		}

		public static string BuildErrorMessage(string message, LocateApiResult result)
		{
			return BuildErrorMessage(message, result, default(LocateApiResult));
		}

		/// <summary>
		/// Puts the message on its own line. Unless result equals the no-error value, it then
		/// appends the integer value, a colon, and ResultStatus followed by the enum name. The
		/// suffix is skipped when the message already ends with it, so a built message passed back
		/// in (which ends with that suffix and no trailing newline) is not extended twice. A null
		/// message gives just a line break before the suffix.
		/// </summary>
		private static string BuildErrorMessage<T>(string message, T result, T defaultT) where T : struct
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine(message);
			if (!Equals(result, defaultT))
			{
				string resultMessage = $"{Convert.ToInt32(result)}: ResultStatus{result}";
				if (message == null || !message.EndsWith(resultMessage))
				{
					builder.Append(resultMessage);
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Each message goes on its own line, with a trailing line break; an empty argument list
		/// gives an empty string.
		/// </summary>
		public static string BuildInfoMessage(params string[] messages)
		{
			StringBuilder builder = new StringBuilder();
			foreach (string message in messages)
			{
				builder.AppendLine(message);
			}
			return builder.ToString();
		}
	}
}
