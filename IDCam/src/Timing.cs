using System;
using System.ComponentModel;
using evdaro.Assorted;
using evdaro.Communication.Timing;

namespace IDCam
{
    /// <summary>
    /// The timing devices of IDCam: their channel impulses become record impulses or evaluation
    /// markers, as the settings' channels say.
    /// </summary>
    public class Timing
    {
        private readonly ISynchronizeInvoke synchronizer;
        private readonly CameraManager cameraManager;

        public IDCamTimingSettings Settings { get; }

        public MultipleTiming TimingPort { get; private set; }

        public event EventHandler<ChannelEventArgs> RecordImpulseReceived;

        public event EventHandler<EvaluationMarkerEventArgs> EvaluationMarkerImpulseReceived;

        public Timing(ISynchronizeInvoke synchronizer, IDCamTimingSettings settings, CameraManager cameraManager)
        {
            this.synchronizer = synchronizer;
            this.cameraManager = cameraManager;
            Settings = settings;
            CreateTimingPort();
        }

        private void CreateTimingPort()
        {
            TimingPort = new MultipleTiming(synchronizer, Settings.TimingDevices);
            TimingPort.Channel += TimingEvents_Channel;
        }

        public void Connect()
        {
            TimingPort.Connect();
        }

        public void Disconnect()
        {
            TimingPort.Disconnect();
        }

        /// <summary>A new, unconnected port to the devices the settings now hold.</summary>
        public void Initialize()
        {
            TimingPort.Disconnect();
            TimingPort.Channel -= TimingEvents_Channel;
            CreateTimingPort();
        }

        /// <summary>
        /// An impulse on a record channel starts a record; on an evaluation marker channel it sets
        /// a marker. One channel may be both.
        /// </summary>
        public void TimingEvents_Channel(object sender, ChannelEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Channel))
                return;
            if (Settings.RecordChannel.Contains(e.Channel))
                Events.OnEvent(RecordImpulseReceived, this, e, synchronizer);
            if (Settings.EvaluationMarkerChannel.Contains(e.Channel))
                Events.OnEvent(EvaluationMarkerImpulseReceived, this, new EvaluationMarkerEventArgs(e, cameraManager), synchronizer);
        }
    }
}
