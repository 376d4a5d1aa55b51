using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace VocomViewModel
{
    /// <summary>
    /// Raises PropertyChanged for a property and for every property that depends on it, directly or
    /// transitively, through ControlledByAttribute.
    /// </summary>
    [Serializable]
    public class INotifyPropertyChangedImpl : INotifyPropertyChanged
    {
        #region Static Part

        /// <summary>
        /// Shared cache holding one dependency table per concrete type, built once under a lock.
        /// Each table maps a property name to every property that must be re-notified with it.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, List<string>>> ctrlTables = new Dictionary<Type, Dictionary<string, List<string>>>();

        /// <summary>
        /// The GUI thread's context. Notifications meant for the GUI thread and SafeInvoke go
        /// through it; the configurator sets it in GuiDispatcher.Init(), the tray program to its own
        /// UI thread. While it is null they run on the calling thread. Its Send must run the
        /// callback inline when called on the GUI thread itself (the WPF and WinForms contexts do).
        /// </summary>
        public static SynchronizationContext GuiContext { get; set; }

        #endregion


        #region Member Variables

        private readonly Dictionary<string, List<string>> ctrlTable;
        private readonly bool fireOnGuiThread;
        private readonly bool fireAsync;
        private readonly Queue<PropertyChangedEventArgs> eventQueue;

        #endregion


        #region Constructors

        /// <summary>
        /// Creates an instance of the class
        /// </summary>
        public INotifyPropertyChangedImpl()
            : this(false)
        {
        }

        /// <summary>
        /// Creates an instance of the class
        /// </summary>
        /// <param name="fireAsync">true to invoke the PropertyChanged event unsing the dispatcher in an asynchronous way, false to do it synchronously</param>
        public INotifyPropertyChangedImpl(bool fireAsync)
            : this(fireAsync, fireAsync)
        {
        }

        /// <summary>
        /// Creates an instance of the class
        /// </summary>
        /// <param name="fireOnGuiThread">true to invoke the PropertyChanged event on the GUI thread (GuiContext), false to do it on the calling thread</param>
        /// <param name="fireAsync">with fireOnGuiThread: true to queue the event there, false to wait until it has been invoked there</param>
        public INotifyPropertyChangedImpl(bool fireOnGuiThread, bool fireAsync)
        {
            this.fireOnGuiThread = fireOnGuiThread;
            this.fireAsync = fireOnGuiThread && fireAsync;

            if (this.fireAsync)
                eventQueue = new Queue<PropertyChangedEventArgs>();

            // GetType() is the runtime derived type, so attributes on subclass properties are
            // included.
            ctrlTable = GetCtrlTable(GetType());
        }

        #endregion


        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Excluded from serialization so that subscribers are not serialized along with the
        /// object.
        /// </summary>
        [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies a property change to property changed listeners (also notifies controlled properties)
        /// </summary>
        /// <param name="propName">the name of the property that has changed</param>
        protected virtual void NotifyPropertyChanged([CallerMemberName]string propName = null)
        {
            NotifyPropertyChanged(new PropertyChangedEventArgs(propName));

            // Lists already hold transitive dependents, so one pass is enough. With Average
            // controlled by Count, a change to Count also raises Average.
            foreach (string ctrlPropName in EnumCtrlList(ctrlTable, propName))
            {
                NotifyPropertyChanged(new PropertyChangedEventArgs(ctrlPropName));
            }
        }

        /// <summary>
        /// Notifies a property change to property changed listeners (also notifies controlled properties)
        /// </summary>
        /// <param name="args">contains the name of the property that has changed</param>
        protected virtual void NotifyPropertyChanged(PropertyChangedEventArgs args)
        {
            SynchronizationContext guiContext = GuiContext;
            if (fireAsync && guiContext != null)
            {

                // Events are dropped when there is no subscriber. Only the event that finds the
                // queue empty schedules a dispatcher drain; later ones wait in the queue and go
                // out in order in that drain.
                if ((PropertyChanged != null) && Enqueue(args))
                {
                    guiContext.Post(
                        state =>
                        {
                            // Drains until empty, including events queued while draining. An
                            // event queued after the drain ends finds the queue empty and
                            // schedules a new drain.
                            while (Dequeue(out args))
                                PropertyChanged?.Invoke(this, args);
                        },
                        null
                    );
                }
            }
            else if (fireOnGuiThread)
            {
                SafeInvoke(() => PropertyChanged?.Invoke(this, args));
            }
            else
            {
                PropertyChanged?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Runs the action on the GUI thread and returns when it has finished; on the calling thread
        /// when that is the GUI thread or no GuiContext is set.
        /// </summary>
        protected static void SafeInvoke(Action action)
        {
            SynchronizationContext guiContext = GuiContext;
            if (guiContext == null || guiContext == SynchronizationContext.Current)
                action();
            else
                guiContext.Send(state => action(), null);
        }

        #endregion


        #region Private Methods

        #region Event Queue Synchronization

        /// <summary>
        /// Enqueues an event in the event queue in a thread-safe manner
        /// </summary>
        /// <param name="args">the event args</param>
        /// <returns>true if the queue was empty before we inserted the event, false otherwise</returns>
        bool Enqueue(PropertyChangedEventArgs args)
        {
            if (!fireAsync)
                throw new InvalidOperationException("Enqueue() must not be called if fireAsync is not activated");

            bool isEmpty = false;

            lock (eventQueue)
            {
                // True only for the first event into an empty queue, the one that must start a
                // drain.
                isEmpty = (eventQueue.Count == 0);
                eventQueue.Enqueue(args);
            }

            return isEmpty;
        }

        /// <summary>
        /// Dequeues an event in a thread-safe manner
        /// </summary>
        /// <param name="args">the dequeued event</param>
        /// <returns>true if args contains a valid output, false if the queue was empty before we tried to dequeue the event</returns>
        bool Dequeue(out PropertyChangedEventArgs args)
        {
            if (!fireAsync)
                throw new InvalidOperationException("Dequeue() must not be called if fireAsync is not activated");

            lock (eventQueue)
            {
                args = (eventQueue.Count == 0) ? null : eventQueue.Dequeue();
            }

            return (args != null);
        }

        #endregion

        #region Lookup/Insert/Find entry in ctrlTable

        static Dictionary<string, List<string>> GetCtrlTable(Type key)
        {
            Dictionary<string, List<string>> ctrlTable;

            lock (ctrlTables)
            {
                if (!ctrlTables.TryGetValue(key, out ctrlTable))
                {
                    ctrlTable = new Dictionary<string, List<string>>();

                    // Only public properties are scanned, so attributes on non-public properties
                    // have no effect. An unknown name throws InvalidProgramException from the
                    // constructor of the first instance.
                    foreach (PropertyInfo pi in key.GetProperties())
                    {
                        foreach (ControlledByAttribute attr in pi.GetCustomAttributes(typeof(ControlledByAttribute), true))
                        {
                            PropertyInfo ctrlByPropInfo = key.GetProperty(attr.ControlledBy);
                            if (ctrlByPropInfo == null)
                                throw new InvalidProgramException(
                                    string.Format(
                                        "Property '{0}' refers to non-existing property '{1}' (Source: ControlledByAttribute in class '{2}')",
                                        pi.Name, attr.ControlledBy, pi.DeclaringType
                                    )
                                );

                            // The table is keyed by the controlling property and lists the
                            // properties it controls.
                            GetCtrlList(ctrlTable, ctrlByPropInfo.Name).Add(pi.Name);
                        }
                    }

                    // The closure is completed before the table is cached, so no instance ever
                    // receives a partial table.
                    DeepLookupCtrlTable(ctrlTable);

                    ctrlTables.Add(key, ctrlTable);
                }
            }

            return ctrlTable;
        }

        static List<string> GetCtrlList(Dictionary<string, List<string>> ctrlTable, string key)
        {
            List<string> ctrlList;

            if (!ctrlTable.TryGetValue(key, out ctrlList))
            {
                ctrlList = new List<string>();
                ctrlTable.Add(key, ctrlList);
            }

            return ctrlList;
        }
        static IEnumerable<string> EnumCtrlList(Dictionary<string, List<string>> ctrlTable, string key)
        {
            List<string> ctrlList;

            if (ctrlTable.TryGetValue(key, out ctrlList))
            {
                foreach (string propName in ctrlList)
                {
                    yield return propName;
                }
            }

            yield break;
        }

        /// <summary>
        /// Repeats until no list grows, turning each list into its transitive closure. For example,
        /// if A controls B and B controls C, A's list becomes B, C.
        /// </summary>
        static void DeepLookupCtrlTable(Dictionary<string, List<string>> ctrlTable)
        {
            bool wasAlteredSinceLastIteration;

            do
            {
                wasAlteredSinceLastIteration = false;

                foreach (string propName in ctrlTable.Keys)
                {
                    List<string> ctrlList;

                    if (ctrlTable.TryGetValue(propName, out ctrlList))
                    {
                        foreach (string ctrlName in DeepEnumCtrlList(ctrlTable, propName))
                        {
                            if (!ctrlList.Contains(ctrlName))
                            {
                                ctrlList.Add(ctrlName);
                                wasAlteredSinceLastIteration = true;
                            }
                        }
                    }
                }
            } while (wasAlteredSinceLastIteration);
        }

        static IEnumerable<string> DeepEnumCtrlList(Dictionary<string, List<string>> ctrlTable, string key)
        {
            List<string> ctrlList;

            if (ctrlTable.TryGetValue(key, out ctrlList))
            {
                // Snapshot, because DeepLookupCtrlTable adds to this same list while the
                // enumeration is still running.
                foreach (string keyAlias in ctrlList.ToArray())
                {
                    yield return keyAlias;

                    foreach (var keyAliasAlias in DeepEnumCtrlList(ctrlTable, keyAlias))
                    {
                        yield return keyAliasAlias;
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
