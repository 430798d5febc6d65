/*
 * Answers a client with one "connectMessage" command whose param carries the appVersion config
 * value. Work builds it through get_cmd and sends its JSON only to the given connection.
 */
using System;
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Socket;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_connectMessage
    {
        public static void Work(IntPtr connId)
        {
            cmd_connectMessage cmd = get_cmd();
            SocketServerManager.Send_Single(connId,cmd.ToJson());
        }

        private static cmd_connectMessage get_cmd()
        {
            cmd_connectMessage cmd = new cmd_connectMessage();
            cmd.action = "connectMessage";
            cmd.param = new subcmd_connectMessage();
            cmd.param.appVersion = ConfigManager.GetConfig("appVersion");
            return cmd;
        }
    }
}
