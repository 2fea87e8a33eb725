namespace daldemex_wtn_library
{
    /// <summary>
    /// A camera's reply to a request, passed on to the owner: the request's method and first
    /// parameter, and the result in the field that fits its type.
    /// </summary>
    public struct BackJSONMessage
    {
        public string strType;
        public int nID;
        public string strParam1;
        public int nResult;
        public long n64Result;
        public uint u32Result;
        public string strResult;
    }

    /// <summary>
    /// A camera event: the parameter's name and its new value.
    /// </summary>
    public struct BackJSONEvent
    {
        public string strName;
        public object oParValue;
    }
}
