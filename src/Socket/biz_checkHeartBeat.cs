/*
 * Answers checkHeartBeat with the engine's heartbeat status, the client id and the engine message;
 * the message replaces the default msg because object initializers run after the constructor.
 */
using System;
using static QUANONEX.Scanner.Biz.engine_twain32;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_checkHeartBeat
    {
        public static void Work(IntPtr connId, cmd_checkHeartBeat data)
        {
            ResponseEntity status_hb = Engine.check_status_heartbeat();

            response_checkHeartBeat response = new response_checkHeartBeat()
            {
                data = new response_status()
                {
                    status = status_hb.Status,
                    uniqueClient = config_environment.unique_client_id
                },
                msg = status_hb.Message
            };

            // examPaperId is taken from web_parameter only while the engine status is 201. Any
            // other status sends "0", and with no web_parameter the field stays null.
            if (config_environment.web_parameter != null)
            {
                if (status_hb.Status != 201)
                {
                    response.data.examPaperId = "0";
                }
                else
                {
                    response.data.examPaperId = config_environment.web_parameter.examPaperId;
                }
            }

            QUANONEX.Scanner.Socket.SocketServerManager.Send_Single(connId, response.ToJson());
        }
    }
}
