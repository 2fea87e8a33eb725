using System;
using System.ComponentModel;

namespace evdaro.Assorted
{
    /// <summary>
    /// Raises events; with a synchronization object that needs it, the handler runs on its thread
    /// and the caller waits for it.
    /// </summary>
    public static class Events
    {
        public delegate void GenericEventHandler(object sender, object data);

        public static void OnEvent<T>(EventHandler<T> handler, object sender, T e, ISynchronizeInvoke synchronizationObject = null)
        {
            if (handler == null)
                return;
            if (synchronizationObject != null && synchronizationObject.InvokeRequired)
                synchronizationObject.Invoke(handler, new object[] { sender, e });
            else
                handler(sender, e);
        }

        public static void OnEvent(EventHandler handler, object sender, EventArgs e)
        {
            handler?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the event as the form without a limit does.
        /// </summary>
        public static void OnEvent(EventHandler handler, object sender, EventArgs e, TimeSpan maximumDelegateTime)
        {
            OnEvent(handler, sender, e);
        }

        public static void OnEvent(GenericEventHandler handler, object sender, object data)
        {
            handler?.Invoke(sender, data);
        }
    }
}
