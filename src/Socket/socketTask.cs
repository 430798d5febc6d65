/*
 * Decodes each socket packet as UTF-8 JSON and reads its action through cmd_base. If biz_limit
 * rejects that action, the packet is dropped silently. Otherwise the same text is deserialized
 * again into the command type of the matching handler. Unknown actions, packets without an action,
 * and any exception raised while dispatching are answered through biz_error. cmd_base and the
 * small command types used by the dispatcher are defined alongside.
 */
using QUANONEX.Scanner.Common;
using Newtonsoft.Json;
using System;
using System.Text;

namespace QUANONEX.Scanner.Biz.Socket
{
    /// <summary>
    /// 处理socketServer收到的数据
    /// </summary>
    public class biz_socketTask
    {
        public static void DoWork(IntPtr connId, byte[] data)
        {
            try
            {
                string cmd_json = Encoding.UTF8.GetString(data);
                // Unknown properties are ignored by default, so any command JSON parses here and
                // only action, code and msg are read.
                cmd_base cmd = JsonConvert.DeserializeObject<cmd_base>(cmd_json);

                //判断指令请求频率
                if (cmd != null && biz_limit.check(cmd.action) == false)
                {
                    return;
                }

                if (cmd != null && string.IsNullOrEmpty(cmd.action) == false)
                {
                    // The handlers for changeScan, startScan and scanTemplate are async void. They
                    // return here at their first await, and their later exceptions never reach the
                    // catch below.
                    switch (cmd.action)
                    {
                        case "getScannerList":
                            biz_getScannerList.Work(connId, JsonConvert.DeserializeObject<cmd_getScannerList>(cmd_json));
                            break;

                        case "startScan":
                            biz_startScan.Work(connId, JsonConvert.DeserializeObject<cmd_startScan2>(cmd_json));
                            break;

                        case "stopScan":
                            biz_stopScan.Work(connId, JsonConvert.DeserializeObject<cmd_stopScan>(cmd_json));
                            break;

                        case "checkHeartBeat":
                            biz_checkHeartBeat.Work(connId, JsonConvert.DeserializeObject<cmd_checkHeartBeat>(cmd_json));
                            break;

                        // Accepted without a handler and without a reply.
                        case "pushCompletedScan"://JTWS2_SCAN_PUSHCOMPLETEDSCAN
                            break;

                        case "changeScan":
                            biz_changeScan.Work(connId, JsonConvert.DeserializeObject<cmd_changeScan>(cmd_json));
                            break;

                        case "loadImage":
                            biz_loadImage.Work(connId, JsonConvert.DeserializeObject<cmd_loadImage>(cmd_json));
                            break;

                        case "getFailedImage":
                            biz_getFailedImage.Work(connId, JsonConvert.DeserializeObject<cmd_getFailedImage>(cmd_json));
                            break;

                        case "reUpload":
                            biz_reUpload.Work(connId, JsonConvert.DeserializeObject<cmd_reUpload>(cmd_json));
                            break;

                        case "scanTemplate":
                            biz_scanTemplate.Work(connId, JsonConvert.DeserializeObject<cmd_scanTemplate>(cmd_json));
                            break;

                        case "deleteBatch":
                            biz_deleteBatch.Work(connId, JsonConvert.DeserializeObject<cmd_deleteBatch>(cmd_json));
                            break;

                        default:
                            biz_error.Work(connId, "无法解析 action：" + cmd.action);
                            break;
                    }
                }
                else
                {
                    // Also reached for JSON null, with the raw text echoed in the error.
                    biz_error.Work(connId, "无法解析：" + cmd_json);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(ex);
                // Bad JSON and synchronous handler failures are logged, and their exception
                // message is returned as the error.
                biz_error.Work(connId, ex.Message);
            }
        }
    }
    public class cmd_base:msg_base
    {
        public cmd_base()
        {
            // Defaults to 200 for every command object.
            code = 200;
        }

        public string action { get; set; }
        public int code { get; set; }
        public string msg { get; set; }
    }

    public class cmd_setInfo:cmd_base
    {
        public subCmd_setInfo data { get; set; }
    }

    public class subCmd_setInfo
    {
        public int side { get; set; }
        public int pageSize { get; set; }
        public int brightness { get; set; }
        public int contrasts { get; set; }
    }

    /// <summary>
    /// Empty, because the scanner list request needs only its action.
    /// </summary>
    public class cmd_getScannerList:cmd_base
    {
    }
}
