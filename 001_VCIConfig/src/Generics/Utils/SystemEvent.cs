using System.Threading;

namespace Generics.Utils
{
    /// <summary>
    /// A named event other processes can open under the same name and wait on.
    /// </summary>
    public class SystemEvent : EventWaitHandle
    {
        /// <summary>
        /// With global set the name lies in the machine-wide namespace ("Global\"), so processes of
        /// other sessions see it too; otherwise it is the session's own.
        /// </summary>
        public SystemEvent(string name, bool initialState, EventResetMode mode, bool global)
            : base(initialState, mode, global ? @"Global\" + name : name)
        {
        }
    }
}
