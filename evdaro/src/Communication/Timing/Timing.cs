using System;
using System.ComponentModel;
using evdaro.Assorted;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// A port to a timing device: impulse lines become channel events, and the last impulse time
    /// is kept.
    /// </summary>
    public class Timing : Communication
    {
        public Time LastImpulseTime { get; private set; }

        public event EventHandler<ChannelEventArgs> Channel;

        public Timing(TimingSettings settings) : base(settings)
        {
        }

        public Timing(ISynchronizeInvoke synchronizationObject, TimingSettings settings) : base(synchronizationObject, settings)
        {
        }

        /// <summary>
        /// An impulse line is 26 characters: [0] marker ('b' blocked, 'c' ignored), [6] 'C', [7]
        /// the channel digit, [8] ' ' start or '/' end, [10-22] HH:mm:ss.ffff.
        /// </summary>
        protected override void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            string line = e.Line;
            if (line.Length == 26 && line[6] == 'C' && char.IsDigit(line[7]) && line[0] != 'b' && line[0] != 'c')
            {
                LastImpulseTime = new Time(line.Substring(10, 13), true);
                Events.OnEvent(Channel, this, new ChannelEventArgs { Channel = line.Substring(6, 2), Time = LastImpulseTime, Flanke = line[8] == '/' }, synchronizationObject);
            }
            base.OnLineReceived(sender, e);
        }
    }
}
