/*
 * Wraps the request-basic-state command, which has no payload bytes, so only the address and
 * command id passed to the base constructor define it.
 */
using System;

namespace Daldemex.WTN.Rs485
{
    [Serializable]
    public class RequestBasicStateCommand : Rs485Command
    {
        protected override int PayloadSize
        {
            get { return 0; }
        }

        public RequestBasicStateCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.REQUEST_BASIC_STATE;
        }

        public RequestBasicStateCommand(byte addr)
            : base(addr, CommandId.REQUEST_BASIC_STATE)
        {
        }

        public override string ToString()
        {
            return base.ToString();
        }

    }
}
