/*
 * Finds an object that can marshal calls onto the UI thread. It wraps the WPF dispatcher so that
 * code written against ISynchronizeInvoke, such as Events.OnEvent, also works with it.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace evdaro.Assorted
{
    public static class Threading
    {
        /// <summary>
        /// The given object, else one over the WPF application's dispatcher, else null when no
        /// application runs.
        /// </summary>
        public static ISynchronizeInvoke GetUIObject(ISynchronizeInvoke synchronizationObject)
        {
            if (synchronizationObject != null)
                return synchronizationObject;
            var application = System.Windows.Application.Current;
            return application == null ? null : new DispatcherInvoke(application.Dispatcher);
        }

        private class DispatcherInvoke : ISynchronizeInvoke
        {
            private readonly Dispatcher _dispatcher;

            public DispatcherInvoke(Dispatcher dispatcher) { _dispatcher = dispatcher; }

            /// <summary>
            /// CheckAccess is true on the dispatcher's own thread, so calls are marshalled only
            /// when they come from another thread.
            /// </summary>
            public bool InvokeRequired { get { return !_dispatcher.CheckAccess(); } }

            public IAsyncResult BeginInvoke(Delegate method, object[] args) { return _dispatcher.BeginInvoke(method, args).Task; }

            /// <summary>
            /// Waits for the dispatched task, then always returns null; the delegate's return value
            /// is not passed back.
            /// </summary>
            public object EndInvoke(IAsyncResult result) { ((Task)result).Wait(); return null; }

            /// <summary>
            /// Blocks the caller until the dispatcher has run the delegate, and returns its result.
            /// </summary>
            public object Invoke(Delegate method, object[] args) { return _dispatcher.Invoke(method, args); }
        }
    }
}
