/*
 * Backs properties with a string-keyed dictionary that uses the calling member's name as key. It
 * raises the base class's change notification only when a stored value actually differs, and the
 * thread-marshalled setter and the equality checks reuse the same GetValue/SetValue pair.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace VocomViewModel
{
    [System.Serializable]
    public class INotifyPropertyChangedDictionaryImpl : INotifyPropertyChangedImpl
    {
        [System.NonSerialized]
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public INotifyPropertyChangedDictionaryImpl() : base(){ }
        public INotifyPropertyChangedDictionaryImpl(bool fireAsync) : base(fireAsync) { }
        public INotifyPropertyChangedDictionaryImpl(bool fireOnGuiThread, bool fireAsync) : base(fireOnGuiThread, fireAsync) { }

		protected T GetValue<T>([CallerMemberName] string key = null)
		{
            // A key that was never set yields default(T), so an unset string property reads as
            // null.
            if (null == key || false == _values.ContainsKey(key))
            {
                return default(T);
            }
            // The cast throws if the stored object is not a T.
            return (T)_values[key];
		}

		protected bool SetValue<T>(T value, [CallerMemberName] string key = null)
		{

            // The old value, default(T) when absent, decides whether to notify. A first null
            // assigned to a string is stored silently, while a first empty string notifies.
            T oldValue = GetValue<T>(key);
            _values[key] = value;

            bool isChanged = (false == object.Equals(oldValue, value));
            if (true == isChanged)
            {
                NotifyPropertyChanged(key);
            }

            return isChanged;
		}

		/// <summary>
		/// SetValue on the GUI thread, for properties set from worker threads.
		/// </summary>
		protected bool SafeSetValue<T>(T value, [CallerMemberName] string key = null)
		{
			bool isChanged = false;
			// The flag is written inside the delegate, so it reports SetValue's result only if
			// SafeInvoke has run the delegate before returning.
			SafeInvoke(() => isChanged = SetValue(value, key));
			return isChanged;
		}

		protected bool IsValueEqual<T>(T value, [CallerMemberName] string key = null)
		{
			return object.Equals(this.GetValue<T>(key), value);
		}

		protected bool CheckValueChanged<T>(T value, [CallerMemberName] string key = null)
		{
			// This is the exact negation of IsValueEqual, and a missing key compares against
			// default(T).
			return (false == object.Equals(this.GetValue<T>(key), value));
		}
	}
}
