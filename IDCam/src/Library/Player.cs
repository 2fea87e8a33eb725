using System;
using System.Linq;

namespace IDCam.Library
{
    /// <summary>
    /// Represents the player
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Enum for the Playing mode
        /// </summary>
        public enum PlayModes
        {
            /// <summary>
            /// Stopped
            /// </summary>
            Stopped = 0,
            /// <summary>
            /// Playing
            /// </summary>
            Playing,
            /// <summary>
            /// Paused
            /// </summary>
            Paused
        }

        /// <summary>
        /// The play mode
        /// </summary>
        private PlayModes playMode;
        /// <summary>
        /// The camera manager
        /// </summary>
        private CameraManager cameraManager;
        /// <summary>
        /// The player thread
        /// </summary>
        private System.Threading.Thread playerThread = null;

        /// <summary>
        /// Gets or sets the play mode.
        /// </summary>
        /// <value>
        /// The play mode.
        /// </value>
        public PlayModes PlayMode
        {
            get { return playMode; }
            set
            {
                playMode = value;
                // Raised on every assignment, even when the mode does not change, and on the
                // calling thread, which may be the caller of Play, Pause or Stop.
                evdaro.Assorted.Events.OnEvent(PlayModeChanged, this, null);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Player"/> class.
        /// </summary>
        /// <param name="cameraManager">The camera manager.</param>
        public Player(CameraManager cameraManager)
        {
            this.cameraManager = cameraManager;
        }

        /// <summary>
        /// Plays this instance.
        /// </summary>
        public void Play()
        {
            // Only one background thread is started; later calls only switch the mode back to
            // Playing.
            if (playerThread == null)
            {
                playerThread = new System.Threading.Thread(new System.Threading.ThreadStart(PlayerRun));
                playerThread.IsBackground = true;
                playerThread.Start();
            }
            PlayMode = PlayModes.Playing;
        }

        /// <summary>
        /// Pauses this instance.
        /// </summary>
        public void Pause()
        {
            // Pausing before Play has ever run leaves the mode unchanged.
            if (playerThread != null)
            {
                PlayMode = PlayModes.Paused;
            }
        }

        /// <summary>
        /// The player runs here
        /// </summary>
        private void PlayerRun()
        {
            while (true)
            {
                // The loop never ends on its own; it only stops through Abort in Stop, and polls
                // every 100 ms while not playing.
                if (PlayMode == PlayModes.Playing)
                {
                    try
                    {
                        var current = cameraManager.Competition.SelectedFrameMarker;
                        // With no selection, playback starts from the first frame.
                        if (current == null)
                            current = cameraManager.Competition.Frames.FirstOrDefault();

                        if (current != null)
                        {
                            int index = cameraManager.Competition.Frames.IndexOf(current);
                            // At the last frame nothing is selected and the loop spins without
                            // sleeping while still Playing.
                            if (index < cameraManager.Competition.Frames.Count - 1)
                            {
                                var next = cameraManager.Competition.Frames[index + 1];
                                // The wait mirrors the recorded gap between frames, capped at one
                                // second; e.g. frames 40 ms apart wait 40 ms, a 5 s gap waits 1 s.
                                int delay = (int)next.Timestamp.Subtract(current.Timestamp).TotalMilliseconds;
                                if (delay > 1000)
                                    delay = 1000;
                                System.Threading.Thread.Sleep(delay);
                                cameraManager.Competition.SelectedFrameMarker = next;
                            }
                        }
                        else
                            System.Threading.Thread.Sleep(100);
                    }
                    catch (Exception ex)
                    {
                        cameraManager.Logging.Log(Texts.LogPlaybackFailed, ex);
                        System.Threading.Thread.Sleep(100);
                    }
                }
                else
                    System.Threading.Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            if (playerThread != null)
            {
                // Thread.Abort ends the loop; the ThreadAbortException is not swallowed by the
                // inner catch because it is re-raised at the end of each catch.
                playerThread.Abort();
                playerThread = null;
            }
            PlayMode = PlayModes.Stopped;
        }


        /// <summary>
        /// Occurs when [play mode changed].
        /// </summary>
        public event System.EventHandler PlayModeChanged;
    }
}
