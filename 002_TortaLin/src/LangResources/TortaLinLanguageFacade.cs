/*
 * Holds a snapshot of every localized UI string as a bindable property and refreshes them all at
 * once. UpdateTranslation copies each value from TortaLinLanguageResources into a private-setter
 * property, then raises one PropertyChanged for the whole object, so bound views re-read every
 * string together. The constructor runs the same copy, so a new instance is filled before anything
 * binds to it. GetState turns a State value into one of the cached strings, so its answers follow
 * the last UpdateTranslation call and not the resource class directly.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LorreLor.Data;

namespace TortaLin.LangResources
{
	/// <summary>
	/// Implements INotifyPropertyChanged so bindings can be told to refresh after the strings are
	/// re-read; no property raises a change on its own.
	/// </summary>
	class TortaLinLanguageFacade : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
	
		/// <summary>
		/// CallerMemberName supplies the caller's member name when none is passed. The
		/// null-conditional invoke makes the call do nothing while there are no subscribers, as
		/// during the constructor.
		/// </summary>
		protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		
		/// <summary>
		/// Each string below can be set only inside this class, and only UpdateTranslation sets
		/// them. The auto-setters raise no event, so a new value stays invisible to bindings until
		/// the closing notification in UpdateTranslation.
		/// </summary>
		public string AppName { get; private set;}
		public string BalloonText_BatteryStatus { get; private set;}
		public string BalloonText_Connection { get; private set;}
		public string BalloonText_DeviceStatus { get; private set;}
		public string BalloonText_NetworkName { get; private set;}
		public string BalloonText_SerialNumber { get; private set;}
		public string BalloonText_SignalStatus { get; private set;}
		public string BalloonText_SignalStrength { get; private set;}
		public string BalloonText_Voltage { get; private set;}
		public string BOOTING { get; private set;}
		public string ContextMenu_Exit { get; private set;}
		public string DIAGNOSIS { get; private set;}
		public string Error_BatteryLevel { get; private set;}
		public string Error_WlanLevel { get; private set;}
		public string FirmwareUpdateFailed { get; private set;}
		public string FirmwareUpdateSucceed { get; private set;}
		public string IDLE { get; private set;}
		public string MessageBox_Error_FirmwareUpdateStart { get; private set;}
		public string MessageBox_Question_Exit { get; private set;}
		public string ProgressFirmware { get; private set;}
		public string ProgressReboot { get; private set;}
		public string ProgressSmartFusion { get; private set;}
		public string REBOOT { get; private set;}
		public string Reminder_Caption { get; private set;}
		public string Reminder_DongleMessage { get; private set;}
		public string Reminder_SetReminder_120Minutes { get; private set;}
		public string Reminder_SetReminder_15Minutes { get; private set;}
		public string Reminder_SetReminder_30Minutes { get; private set;}
		public string Reminder_SetReminder_60Minutes { get; private set;}
		public string Reminder_SetReminder_Caption { get; private set;}
		public string Reminder_UsbMessage { get; private set;}
		public string Reminder_WlanMessage { get; private set;}
		public string ToastButton_Connect { get; private set;}
		public string ToastText_DeviceConnected { get; private set;}
		public string ToastText_NewDeviceFound { get; private set;}
		public string ToolTip_BatteryVoltage { get; private set;}
		public string ToolTip_DeviceStatus { get; private set;}
		public string ToolTip_SerialNumber { get; private set;}
		public string ToolTip_SignalStrength { get; private set;}
		public string ToolTip_WlanQuality { get; private set;}
		public string Unknown { get; private set;}
		public string UPDATE { get; private set;}
		public string UPDATE2 { get; private set;}
		public string UpdateMessage { get; private set;}
		public string UpdateTitle { get; private set;}
		public string UploadFile { get; private set;}
		public string Warning_BatteryLevel { get; private set;}
		public string Warning_WlanLevel { get; private set;}

		/// <summary>
		/// Filling the strings here means the properties hold resource values from construction on.
		/// PropertyChanged has no subscribers yet, so the notification at the end of
		/// UpdateTranslation has no effect this time.
		/// </summary>
		public TortaLinLanguageFacade()
		{
			UpdateTranslation();
		}
		
		/// <summary>
		/// Re-reads every resource string on each call. The properties are only snapshots, so a
		/// later change in TortaLinLanguageResources appears here only after the next call. A new
		/// string needs both a property above and a line here; without the line, the property stays
		/// null.
		/// </summary>
		public void UpdateTranslation()
		{
			AppName = TortaLinLanguageResources.AppName;
			BalloonText_BatteryStatus = TortaLinLanguageResources.BalloonText_BatteryStatus;
			BalloonText_Connection = TortaLinLanguageResources.BalloonText_Connection;
			BalloonText_DeviceStatus = TortaLinLanguageResources.BalloonText_DeviceStatus;
			BalloonText_NetworkName = TortaLinLanguageResources.BalloonText_NetworkName;
			BalloonText_SerialNumber = TortaLinLanguageResources.BalloonText_SerialNumber;
			BalloonText_SignalStatus = TortaLinLanguageResources.BalloonText_SignalStatus;
			BalloonText_SignalStrength = TortaLinLanguageResources.BalloonText_SignalStrength;
			BalloonText_Voltage = TortaLinLanguageResources.BalloonText_Voltage;
			BOOTING = TortaLinLanguageResources.BOOTING;
			ContextMenu_Exit = TortaLinLanguageResources.ContextMenu_Exit;
			DIAGNOSIS = TortaLinLanguageResources.DIAGNOSIS;
			Error_BatteryLevel = TortaLinLanguageResources.Error_BatteryLevel;
			Error_WlanLevel = TortaLinLanguageResources.Error_WlanLevel;
			FirmwareUpdateFailed = TortaLinLanguageResources.FirmwareUpdateFailed;
			FirmwareUpdateSucceed = TortaLinLanguageResources.FirmwareUpdateSucceed;
			IDLE = TortaLinLanguageResources.IDLE;
			MessageBox_Error_FirmwareUpdateStart = TortaLinLanguageResources.MessageBox_Error_FirmwareUpdateStart;
			MessageBox_Question_Exit = TortaLinLanguageResources.MessageBox_Question_Exit;
			ProgressFirmware = TortaLinLanguageResources.ProgressFirmware;
			ProgressReboot = TortaLinLanguageResources.ProgressReboot;
			ProgressSmartFusion = TortaLinLanguageResources.ProgressSmartFusion;
			REBOOT = TortaLinLanguageResources.REBOOT;
			Reminder_Caption = TortaLinLanguageResources.Reminder_Caption;
			Reminder_DongleMessage = TortaLinLanguageResources.Reminder_DongleMessage;
			Reminder_SetReminder_120Minutes = TortaLinLanguageResources.Reminder_SetReminder_120Minutes;
			Reminder_SetReminder_15Minutes = TortaLinLanguageResources.Reminder_SetReminder_15Minutes;
			Reminder_SetReminder_30Minutes = TortaLinLanguageResources.Reminder_SetReminder_30Minutes;
			Reminder_SetReminder_60Minutes = TortaLinLanguageResources.Reminder_SetReminder_60Minutes;
			Reminder_SetReminder_Caption = TortaLinLanguageResources.Reminder_SetReminder_Caption;
			Reminder_UsbMessage = TortaLinLanguageResources.Reminder_UsbMessage;
			Reminder_WlanMessage = TortaLinLanguageResources.Reminder_WlanMessage;
			ToastButton_Connect = TortaLinLanguageResources.ToastButton_Connect;
			ToastText_DeviceConnected = TortaLinLanguageResources.ToastText_DeviceConnected;
			ToastText_NewDeviceFound = TortaLinLanguageResources.ToastText_NewDeviceFound;
			ToolTip_BatteryVoltage = TortaLinLanguageResources.ToolTip_BatteryVoltage;
			ToolTip_DeviceStatus = TortaLinLanguageResources.ToolTip_DeviceStatus;
			ToolTip_SerialNumber = TortaLinLanguageResources.ToolTip_SerialNumber;
			ToolTip_SignalStrength = TortaLinLanguageResources.ToolTip_SignalStrength;
			ToolTip_WlanQuality = TortaLinLanguageResources.ToolTip_WlanQuality;
			Unknown = TortaLinLanguageResources.Unknown;
			UPDATE = TortaLinLanguageResources.UPDATE;
			UPDATE2 = TortaLinLanguageResources.UPDATE2;
			UpdateMessage = TortaLinLanguageResources.UpdateMessage;
			UpdateTitle = TortaLinLanguageResources.UpdateTitle;
			UploadFile = TortaLinLanguageResources.UploadFile;
			Warning_BatteryLevel = TortaLinLanguageResources.Warning_BatteryLevel;
			Warning_WlanLevel = TortaLinLanguageResources.Warning_WlanLevel;
			// An empty property name tells INotifyPropertyChanged listeners that every property
			// may have changed, so one event refreshes all bindings instead of one event per
			// string. The call must stay after the assignments so that listeners read the new
			// values.
			NotifyPropertyChanged("");
		}
		/// <summary>
		/// Maps a device State to its localized label from the cached properties. UNKNOWN maps to
		/// the Unknown property, and the other six named states map to the property of the same
		/// name.
		/// </summary>
		public string GetState(State state)
		{
			switch (state)
			{
				case State.UNKNOWN:
				return Unknown;

				case State.IDLE:
				return IDLE;

				case State.UPDATE:
				return UPDATE;

				case State.UPDATE2:
				return UPDATE2;

				case State.DIAGNOSIS:
				return DIAGNOSIS;

				case State.BOOTING:
				return BOOTING;

				case State.REBOOT:
				return REBOOT;

				// Any State value without a case falls back to its untranslated enum name, so a
				// new state needs a case here to be localized.
				default: 
				return state.ToString();
			}
		}
	}
}
