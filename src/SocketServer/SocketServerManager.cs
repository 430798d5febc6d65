/*
 * The WebSocket server the web page talks to (WebSocketSharp). Each connection gets an IntPtr id
 * from a counter; binary frames go to on_message_byte, text frames to on_message_string, and
 * on_close gets the count of open connections with the closing one included. Sends are text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QUANONEX.Scanner.Common;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace QUANONEX.Scanner.Socket
{
    /// <summary>
    /// Only one server listens at a time. The callbacks are static, so the latest successful Start
    /// sets them for every connection.
    /// </summary>
    public static class SocketServerManager
    {
        private static WebSocketServer server;
        /// <summary>
        /// Counter behind the connection ids. Interlocked makes each id unique across the library's
        /// threads, and the first id is 1.
        /// </summary>
        private static long last_id;
        /// <summary>
        /// Open connections by id, guarded by locking the dictionary itself. Sends look up or copy
        /// sessions under the lock and then send outside it, so a slow send does not hold up OnOpen
        /// or OnClose.
        /// </summary>
        private static readonly Dictionary<IntPtr, socket_session> sessions = new Dictionary<IntPtr, socket_session>();

        private static Action<IntPtr, byte[]> on_message_byte;
        private static Action<IntPtr, string> on_message_string;
        private static Action<IntPtr, int> on_close;
        private static Action<IntPtr> on_connect;

        /// <summary>
        /// url like "ws://127.0.0.1:8181"; a path in it (e.g. "/scan") becomes the service path.
        /// </summary>
        public static bool Start(string url, Action<IntPtr, byte[]> _on_message_byte, Action<IntPtr, string> _on_message_string,
            Action<IntPtr, int> _on_close, Action<IntPtr> _on_connect)
        {
            try
            {
                // Calling Start again while the server is listening returns false and keeps the
                // first server and callbacks.
                if (server != null && server.IsListening)
                {
                    return false;
                }
                on_message_byte = _on_message_byte;
                on_message_string = _on_message_string;
                on_close = _on_close;
                on_connect = _on_connect;

                Uri uri = new Uri(url);
                server = new WebSocketServer(uri.GetLeftPart(UriPartial.Authority));
                server.AddWebSocketService<socket_session>(uri.AbsolutePath);
                server.Start();
                return server.IsListening;
            }
            catch (Exception ex)
            {
                // A malformed url or a port already in use ends here, and Start returns false.
                LogManager.WriteLog(ex);
                return false;
            }
        }

        /// <summary>
        /// 发给指定连接；未知或已关闭的连接忽略
        /// </summary>
        public static void Send_Single(IntPtr connId, string text)
        {
            socket_session session;
            lock (sessions)
            {
                // An unknown id leaves session null, so nothing is sent.
                sessions.TryGetValue(connId, out session);
            }
            if (session != null)
            {
                session.send(text);
            }
        }

        /// <summary>
        /// 发给所有打开的连接
        /// </summary>
        public static void Send_Family(IntPtr connId, string text)
        {
            List<socket_session> list;
            lock (sessions)
            {
                // The sessions are copied so the sends run without holding the lock.
                list = sessions.Values.ToList();
            }
            foreach (var session in list)
            {
                session.send(text);
            }
        }

        private class socket_session : WebSocketBehavior
        {
            private IntPtr conn_id;

            protected override void OnOpen()
            {
                // The id is assigned on open, so a session has no id of its own before OnOpen
                // runs.
                conn_id = new IntPtr(Interlocked.Increment(ref last_id));
                lock (sessions)
                {
                    sessions[conn_id] = this;
                }
                try
                {
                    // If on_connect fails, the failure is logged and the session stays registered.
                    on_connect?.Invoke(conn_id);
                }
                catch (Exception ex)
                {
                    LogManager.WriteLog(ex);
                }
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                // Frames that are neither binary nor text reach neither callback.
                if (e.IsBinary)
                {
                    on_message_byte?.Invoke(conn_id, e.RawData);
                }
                else if (e.IsText)
                {
                    on_message_string?.Invoke(conn_id, e.Data);
                }
            }

            protected override void OnClose(CloseEventArgs e)
            {
                int count;
                lock (sessions)
                {
                    // The count is read before removal, so the callback gets the number including
                    // this connection; closing the only open one passes 1.
                    count = sessions.Count;
                    // A second close for the same id finds nothing to remove and returns early, so
                    // on_close runs at most once per connection.
                    if (!sessions.Remove(conn_id))
                    {
                        return;
                    }
                }
                on_close?.Invoke(conn_id, count);
            }

            public void send(string text)
            {
                try
                {
                    // Text for a socket that is not open is dropped. A failure in Send is logged
                    // rather than thrown, so a broadcast carries on to the other sessions.
                    if (State == WebSocketState.Open)
                    {
                        Send(text);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.WriteLog(ex);
                }
            }
        }
    }
}
