namespace Daldemex.WTN.Rs485
{
    public enum Address : byte
    {
        Optireceiver = Rs485Command.OPTIC_DEVICE_ADDR
    }
}
