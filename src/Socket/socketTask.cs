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
                cmd_base cmd = JsonConvert.DeserializeObject<cmd_base>(cmd_json);

                //判断指令请求频率
                if (cmd != null && biz_limit.check(cmd.action) == false)
                {
                    return;
                }

                if (cmd != null && string.IsNullOrEmpty(cmd.action) == false)
                {
                    switch (cmd.action)
                    {
                        case "getScannerList":
                            cmd_getScannerList command1 = JsonConvert.DeserializeObject<cmd_getScannerList>(cmd_json);
                            biz_getScannerList.Work(connId, command1);
                            break;

                        case "startScan":
                            cmd_startScan2 command2 = JsonConvert.DeserializeObject<cmd_startScan2>(cmd_json);
                            biz_startScan.Work(connId, command2);
                            break;

                        case "stopScan":
                            cmd_stopScan command3 = JsonConvert.DeserializeObject<cmd_stopScan>(cmd_json);
                            biz_stopScan.Work(connId, command3);
                            break;

                        case "checkHeartBeat":
                            cmd_checkHeartBeat command4 = JsonConvert.DeserializeObject<cmd_checkHeartBeat>(cmd_json);
                            biz_checkHeartBeat.Work(connId, command4);
                            break;

                        case "pushCompletedScan"://JTWS2_SCAN_PUSHCOMPLETEDSCAN
                            break;

                        case "changeScan":
                            cmd_changeScan command6 = JsonConvert.DeserializeObject<cmd_changeScan>(cmd_json);
                            biz_changeScan.Work(connId, command6);
                            break;

                        case "loadImage":
                            cmd_loadImage command7 = JsonConvert.DeserializeObject<cmd_loadImage>(cmd_json);
                            biz_loadImage.Work(connId, command7);
                            break;

                        case "getFailedImage":
                            cmd_getFailedImage command8 = JsonConvert.DeserializeObject<cmd_getFailedImage>(cmd_json);
                            biz_getFailedImage.Work(connId, command8);
                            break;

                        case "reUpload":
                            cmd_reUpload command9 = JsonConvert.DeserializeObject<cmd_reUpload>(cmd_json);
                            biz_reUpload.Work(connId, command9);
                            break;

                        case "scanTemplate":
                            cmd_scanTemplate command10 = JsonConvert.DeserializeObject<cmd_scanTemplate>(cmd_json);
                            biz_scanTemplate.Work(connId, command10);
                            break;

                        case "deleteBatch":
                            cmd_deleteBatch command11 = JsonConvert.DeserializeObject<cmd_deleteBatch>(cmd_json);
                            biz_deleteBatch.Work(connId, command11);
                            break;

                        default:
                            biz_error.Work(connId, "无法解析 action：" + cmd.action);
                            break;
                    }
                }
                else
                {
                    biz_error.Work(connId, "无法解析：" + cmd_json);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(ex);
                biz_error.Work(connId, ex.Message);
            }
        }
    }
    public class cmd_base:msg_base
    {
        public cmd_base()
        {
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

    public class cmd_getScannerList:cmd_base
    {
    }
}
