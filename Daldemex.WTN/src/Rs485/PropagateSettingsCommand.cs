/*
 * Wraps the propagate-settings command, which declares a two-byte payload but exposes no accessors
 * for it, so the class only fixes the address and command id.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class PropagateSettingsCommand : Rs485Command
    {
        private enum Index
        {
            Rfu = 1,
        }

        protected override int PayloadSize
        {
            get { return 2; }
        }

        /// <summary>
        /// Construct from byte array
        /// </summary>
        /// <param name="cmdData"></param>
        public PropagateSettingsCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            // Assigned after the base constructor runs, so the id is PROPAGATE_SETTINGS whatever
            // the given bytes held.
            Cmd = (byte)CommandId.PROPAGATE_SETTINGS;
        }

        /// <summary>
        /// Construct from parameters
        /// </summary>
        /// <param name="addr"></param>
        public PropagateSettingsCommand(byte addr)
            : base(addr, CommandId.PROPAGATE_SETTINGS)
        {
        }

    }
}
