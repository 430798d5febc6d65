/*
 * Builds the per-sheet scanFinish message and sends it to the connection stored in
 * current_invoker. With a file entity, the exam fields come from that entity and the code follows
 * the upload result. Without one, they come from web_parameter and the code is 509. Errors while
 * building are logged, not thrown. A null command, returned for panel test scans, sends nothing.
 */
using System;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_scanFinish
    {
        public static void Work(Database.tb_file_info entity, ResponseEntity<response_http_uploadImg2> http_result)
        {
            cmd_scanFinish cmd = new cmd_scanFinish();
            try
            {
                if (entity != null)
                {
                    cmd = get_cmd(entity, http_result);
                }
                else
                {
                    cmd = get_cmd(http_result);
                }
                
            }
            catch (Exception e)
            {
                Common.LogManager.WriteLog(e);
            }

            //发送扫描完成
            if (cmd != null)
            {
                // current_invoker is the connection last stored by startScan, scanTemplate or
                // reUpload, not the sender of any particular file.
                QUANONEX.Scanner.Socket.SocketServerManager.Send_Single(config_environment.current_invoker, cmd.ToJson());
            }
        }

        private static cmd_scanFinish get_cmd(Database.tb_file_info entity, ResponseEntity<response_http_uploadImg2> http_result)
        {
            cmd_scanFinish result = new cmd_scanFinish();
            result.action = "scanFinish";
            result.param = new subCmd_scanFinish();
            result.param.isTest = entity.fi_isTest;
            result.param.examId = entity.fi_examId;
            result.param.examPaperId = entity.fi_examPaperId;
            result.param.accountId = entity.fi_accountId.ToString();
            result.param.zipId = entity.fi_zipId;
            // Upload Status 1 maps to 200 and -2 maps to 400 with a timeout message. Any other
            // value maps to 509 with the upload's own message; for example, Status 0 gives 509.
            if (http_result.Status == 1)
            {
                result.code = 200;
                result.msg = "上传成功";
            }
            else if (http_result.Status == -2)
            {
                result.code = 400;
                result.msg = "上传超时";
            }
            else
            {
                result.code = 509;
                result.msg = http_result.Message;
            }
            return result;
        }

        private static cmd_scanFinish get_cmd(ResponseEntity<response_http_uploadImg2> http_result)
        {
            // For the two panel test scan types this returns null, which makes Work skip the send.
            if (config_environment.scan_type == ScanType.Test_Panel_1_Side || config_environment.scan_type == ScanType.Test_Panel_2_Sides)
            {
                return null;
            }

            cmd_scanFinish result = new cmd_scanFinish();
            result.action = "scanFinish";
            result.param = new subCmd_scanFinish();
            result.param.isTest = config_environment.web_parameter.isTest;
            result.param.examId = config_environment.web_parameter.examId;
            result.param.examPaperId = config_environment.web_parameter.examPaperId;
            result.param.accountId = config_environment.web_parameter.accountId.ToString();
            result.param.zipId = config_environment.web_parameter.zipId;
            result.code = 509;
            result.msg = http_result.Message;
            return result;
        }
    }
}
