/*
 * Wraps an error text in a response_error, which has code 500 and action error, and passes it to
 * Send_Family.
 */
using System;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_error
    {
        public static void Work(IntPtr connId, string msg)
        {
            QUANONEX.Scanner.Socket.SocketServerManager.Send_Family(connId, new response_error(msg).ToJson());
        }
    }
}
