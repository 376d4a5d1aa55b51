/*
 * Describes one status entry with plain auto-properties that raise no notification when set.
 * Callers push updates to bindings by calling NotifyChangedState afterwards.
 */
using Generics.Utils;
using VocomViewModel;
using System;
using System.ComponentModel;

namespace VCIConfig
{
	public class StatusItem : INotifyPropertyChangedImpl
	{
        public enum StatusTypeEnum { Unknown, Error, Warning, Info}
        public int ID { get; set; } = -1;
		public string Type { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		public string ShortInfo{ get; set; } = string.Empty;
		public string Description { get; set; } = string.Empty;

		public StatusItem() { }
		public StatusItem(int ID, string Type, string Name, string ShortInfo)
		{
			this.ID = ID;
			// Null or empty arguments are stored as empty strings, so right after this constructor
			// no text property is null.
			this.Type = (string.IsNullOrEmpty(Type) ? string.Empty : Type);
			this.Name = (string.IsNullOrEmpty(Name) ? string.Empty : Name);
			this.ShortInfo  = (string.IsNullOrEmpty(ShortInfo) ? string.Empty : ShortInfo);
		}

		public void NotifyChangedState() 
		{
			// Only Type, Name and Description are announced, so changes to ID or ShortInfo are not
			// signalled here.
			NotifyPropertyChanged(nameof(Type));
			NotifyPropertyChanged(nameof(Name));
			NotifyPropertyChanged(nameof(Description));
		}
	}
}
