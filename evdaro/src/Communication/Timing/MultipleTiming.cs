using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using evdaro.Assorted;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// The ports to all timing devices as one group; their impulses arrive as one Channel event.
    /// </summary>
    public class MultipleTiming : MultipleCommunication
    {
        public event EventHandler<ChannelEventArgs> Channel;

        public MultipleTiming(ISynchronizeInvoke synchronizationObject, IEnumerable<TimingSettings> devices)
        {
            SynchronizationObject = synchronizationObject;
            foreach (TimingSettings device in devices)
            {
                var timing = new Timing(synchronizationObject, device);
                timing.Channel += (sender, e) => Events.OnEvent(Channel, this, e, SynchronizationObject);
                Ports.Add(timing);
            }
            RegisterEvents();
        }

        /// <summary>Whether every device is an OptiC3 camera; true for none.</summary>
        public bool AllArePelraVikDevice
        {
            get { return Ports.All(p => ((TimingSettings)p.Settings).Device == Devices.OptiC3); }
        }
    }
}
