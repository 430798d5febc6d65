/*
 * Handles stopScan by clearing scan_state and reporting the exam id, paper id and scanned count of
 * the current web_parameter, then resetting its examPaperId to "0". work_detail is public and
 * returns the reply without sending it; Work does the sending.
 */
using QUANONEX.Scanner.Common;
using System;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_stopScan
    {
        public static void Work(IntPtr connId, cmd_stopScan data)
        {
            response_stopScan response = work_detail(connId, data);
            QUANONEX.Scanner.Socket.SocketServerManager.Send_Single(connId, response.ToJson());
        }

        public static response_stopScan work_detail(IntPtr connId, cmd_stopScan data)
        {
            // Cleared before anything can throw, so the stop takes effect even when building the
            // reply fails.
            config_environment.scan_state = false;
            response_stopScan response = new response_stopScan();
            response.param = new response_stopScanSub();

            try
            {
                if (config_environment.web_parameter != null)
                {
                    response.param.examId = config_environment.web_parameter.examId;
                    response.param.examPaperId = config_environment.web_parameter.examPaperId;
                    response.param.scanCount = new biz_db().get_count_by_seq(config_environment.web_parameter.batchNumber, config_environment.web_parameter.zipId, config_environment.web_parameter.paperSchema);
                    // Reset after the copy, so the reply still carries the old id. Example: "42"
                    // is reported and "0" is stored.
                    config_environment.web_parameter.examPaperId = "0";
                }
            }
            catch (Exception e)
            {
                LogManager.WriteLog(e);
                response.code = 500;
                response.msg = e.Message;
            }
            return response;
        }
    }
}
