using System.Linq;
using evdaro.XKeys;

namespace IDCam.Library
{
    /// <summary>
    /// Class representing the XKeys Implementation
    /// </summary>
    public class XKeysImplementation
    {
        /// <summary>
        /// The camera manager
        /// </summary>
        private readonly CameraManager cameraManager;

        /// <summary>
        /// The settings
        /// </summary>
        private readonly XKeysSettings settings;

        /// <summary>
        /// The XKeys Manager
        /// </summary>
        private readonly XKeysManager manager;

        /// <summary>
        /// Initializes a new instance of the <see cref="XKeysImplementation" /> class.
        /// </summary>
        /// <param name="cameraManager">The camera manager.</param>
        /// <param name="settings">The settings.</param>
        public XKeysImplementation(CameraManager cameraManager, XKeysSettings settings)
        {
            this.cameraManager = cameraManager;
            this.settings = settings;

            // Key events come from this manager, so the mapping below is read at the time of each
            // key change, not copied at construction.
            manager = new XKeysManager(this.settings.XKeys);

            manager.KeyStateChanged += (sender, keyEventArgs) =>
            {
                // A key matches only on device, column and row together; with duplicate mappings
                // only the first is used.
                var mappedkey = this.settings.KeyMappings.FirstOrDefault(m => m.Column == keyEventArgs.Column && m.Row == keyEventArgs.Row && m.DeviceNumber == keyEventArgs.DeviceNumber);
                // The command runs on key-down (and its repeats) only, on the camera manager's
                // thread, in the order of the presses.
                if (mappedkey != null && keyEventArgs.IsDown)
                {
                    var meaning = mappedkey.Meaning;
                    var sync = this.cameraManager.synchronizer;
                    if (sync != null && sync.InvokeRequired)
                        sync.Invoke(new System.Action(() => this.cameraManager.ProcessKeyboard(meaning)), null);
                    else
                        this.cameraManager.ProcessKeyboard(meaning);
                }
                // Unmapped keys are left unhandled so other listeners can still process them.
                keyEventArgs.IsHandled = mappedkey != null;
            };

            // Started last so no key event can arrive before the handler is attached.
            manager.Start();
        }
    }
}
