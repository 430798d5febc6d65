/*
 * Connects socket server events to the scanning code. Binary messages run biz_socketTask.DoWork on
 * the thread pool, new connections go to biz_connectMessage, text messages are ignored, and when
 * the last connection closes, scan_state is reset.
 */
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Socket;

using QUANONEX.Scanner.Biz.Socket;

namespace QUANONEX.Scanner.Biz {
    public class biz_socketServer {
        static public bool Start(string url) {
            return SocketServerManager.Start(url, on_message_byte, on_message_string, on_close, on_connect);
        }

        private static void on_connect(System.IntPtr connId) {
            biz_connectMessage.Work(connId);
        }

        private static void on_message_string(System.IntPtr connId, string data) {
        }

        /// <summary>
        /// Task.Run returns the socket callback at once while the command runs, so several
        /// messages, even from one connection, can be handled at the same time.
        /// </summary>
        private static void on_message_byte(System.IntPtr connId, byte[] data) {
            System.Threading.Tasks.Task.Run(()=> {
                biz_socketTask.DoWork(connId, data);
            });
        }

        public static void on_close(System.IntPtr connId, int connection_count) {
            // A connection_count of 1 or less counts as the last client leaving, so scan_state is
            // cleared.
            if(connection_count <= 1) {
                config_environment.scan_state = false;
            }
        }

        /// <summary>
        /// Replies go only to the connection stored in config_environment.current_invoker.
        /// </summary>
        static public void Send(string txt) {
            SocketServerManager.Send_Single(config_environment.current_invoker, txt);
        }

    }
}
