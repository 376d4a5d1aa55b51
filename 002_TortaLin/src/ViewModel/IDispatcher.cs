/*
 * Contract that reports whether invoking is required and invokes an action, returning an object or
 * a task.
 */
using System;
using System.Threading.Tasks;

namespace TortaLin.ViewModel
{
    public interface IDispatcher
    {
        // Public members

        bool InvokeRequired { get; }

        object Invoke(Action action);

        Task<object> InvokeAsync(Action action);
    }
}
