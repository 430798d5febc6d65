/*
 * Reports the end of a scan batch. Unless told to act immediately, it blocks until http_manager's
 * upload queue is empty. It then resets examPaperId and, for formal or web-test scans, sends
 * scanFinishBatch to current_invoker; it also calls notify_scan_finish for stop statuses 1 and 3.
 */
using SqlSugar;
using System.Collections.Concurrent;
using System.Threading;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_scanFinishBatch
    {
        public static void Work(int stopStatus,bool immediate)
        {
            //发送扫描批次
            if (!immediate)
            {
                // Polls every 100 ms on the calling thread. Example: a queue that drains after
                // three checks waits about 0.3 s, plus the 1 s pause below.
                while (!http_manager.check_is_queue_empty())
                {
                    System.Threading.Thread.Sleep(100);
                }
                //注意，上传完毕后，在面板上还有 完成上传数量的提示，需要花几秒钟时间
                //加上 疑似有 上传的线程还没有执行完毕，
                System.Threading.Thread.Sleep(1000);
            }

            if (config_environment.web_parameter != null)
            {
                // After this, the heartbeat and stopScan report examPaperId as "0".
                config_environment.web_parameter.examPaperId = "0";
            }

            if (config_environment.scan_type == ScanType.Formal || config_environment.scan_type == ScanType.Test_From_Web)
            {
                QUANONEX.Scanner.Socket.SocketServerManager.Send_Single(config_environment.current_invoker, get_cmd(stopStatus).ToJson());
                if (stopStatus==1||stopStatus==3)//只有是扫描完成并且是成功完成的 发送这个请求
                {
                    http_manager.notify_scan_finish();
                }
            }
        }

        /// <summary>
        /// With no web_parameter, zipId and isTest stay 0.
        /// </summary>
        private static cmd_scanFinishBatch get_cmd(int stopStatus)
        {
            cmd_scanFinishBatch result = new cmd_scanFinishBatch();
            result.action = "scanFinishBatch";
            result.param = new subCmd_scanFinishBatch();
            result.param.stopStatus = stopStatus;
            if (config_environment.web_parameter != null)
            {
                result.param.zipId = config_environment.web_parameter.zipId;
                result.param.isTest = config_environment.web_parameter.isTest;
            }
            return result;
        }
    }
}
