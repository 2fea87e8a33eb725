/*
 * Carries one outgoing message: an ID, a command string, the bytes to send and whether an answer
 * is expected.
 */
using System;
using NetMQ;
using System.Net.Sockets;
using System.Drawing.Imaging;


namespace WebSocketLibrary
{
    public class TMSendMessage
    {
        public Int32 nTrID;
        public String strCommandString;
        public Byte[] bySendBuffer;
        public bool bAnswerExpected;
    }
}
