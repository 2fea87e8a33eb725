namespace Daldemex.WTN.Serial
{
    /// <summary>
    /// Signature of handlers that receive InvalidCmdArgs for a rejected command.
    /// </summary>
    public delegate void InvalidCmdReceivedEventHandler(object sender, InvalidCmdArgs args);
}
