/*
 * Holds one outgoing message as public fields: ID, send string, method and parameters.
 */
using System;

namespace WebSocketLibrary
{
	public class JSONSendMessage
    {
		public int    nID;
        public string strSendString;

        public string strMethod;
        public string strParam1;
        public object strParam2;
        public Int64  nPar2;
	}
}
