/*
 * Handles reUpload. If no scan is running and the upload queue is empty, it copies the request's
 * batch, subject, URL, JSON and token into the shared web_parameter, loads the files not yet
 * uploaded, and queues one reUpload job per front-side file through http_manager. An empty list is
 * answered at once with an all-finish reply whose counts are zero, and any exception is answered
 * with a 500 error reply. scan_state is held true only while this method runs, and a refused call
 * leaves it untouched.
 */
using QUANONEX.Scanner.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUANONEX.Scanner.Biz.Socket
{
    /// <summary>
    /// 接收服务器端重新上传指令 并执行
    /// </summary>
    public class biz_reUpload
    {
        /// <summary>
        /// 启动扫描时的动作
        /// </summary>
        public static del_notify_startScan on_startScan;

        /// <summary>
        /// Replaced on each accepted reUpload with the full not-uploaded list, back sides included.
        /// </summary>
        public static List<Database.tb_file_info> current_list = new List<Database.tb_file_info>();

        public static void Work(IntPtr connId, cmd_reUpload data)
        {
            bool refused = false;
            try
            {
                if (config_environment.scan_state == true || http_manager.check_is_queue_empty() == false)
                {
                    response_reUpload_error response = new response_reUpload_error();
                    response.batchNumber = data.batchNumber;
                    response.subjectCode = data.subjectCode;
                    response.code = 500;
                    response.msg = "扫描正在进行中或有尚未完成的上传";
                    QUANONEX.Scanner.Socket.SocketServerManager.Send_Single(connId, response.ToJson());
                    refused = true;
                    return;
                }

                // web_parameter must already exist. If it is null, this line throws, the catch
                // sends the error, and finally clears scan_state.
                config_environment.web_parameter.batchNumber = data.batchNumber;
                config_environment.web_parameter.subjectCode = data.subjectCode;
                config_environment.web_parameter.uploadUrl = data.uploadUrl;
                config_environment.web_parameter.jsonParam = data.jsonParam;
                config_environment.web_parameter.token = data.token;
                // Later replies that use current_invoker go to this connection.
                config_environment.current_invoker = connId;

                // Set before on_startScan and the uploads start, so a startScan, changeScan or
                // reUpload arriving meanwhile is refused.
                config_environment.scan_state = true;
                // The delegate must be assigned; a null one throws and ends in the error reply.
                on_startScan(data.uploadUrl);
                List<Database.tb_file_info> list = new biz_db().get_not_upload_list(data.batchNumber, data.subjectCode);
                current_list = list;
                if (list.Count > 0)
                {
                    // One item a sheet: its front side's item sends both sides, as notify_reUpload counts them.
                    foreach (Database.tb_file_info entity in list.Where(x => x.fi_side == 1))
                    {
                        upload_item upload_file_info = new upload_item()
                        {
                            entity = entity,
                            result = new ResponseEntity<response_http_uploadImg2>(),
                            upload_type = upload_type_enum.reUpload
                        };
                        new http_manager().Upload(upload_file_info);
                    }
                }
                else
                {
                    // Nothing is left to send, so completion is reported immediately with number
                    // and failedNumber both 0.
                    response_reUpload_all_finish response = new response_reUpload_all_finish();
                    response.subjectCode = data.subjectCode;
                    response.batchNumber = data.batchNumber;
                    response.number = 0;
                    response.failedNumber = 0;
                    QUANONEX.Scanner.Socket.SocketServerManager.Send_Single(connId, response.ToJson());
                }
            }
            catch (Exception e)
            {
                response_reUpload_error response = new response_reUpload_error();
                response.batchNumber = data.batchNumber;
                response.subjectCode = data.subjectCode;
                response.code = 500;
                response.msg = e.Message;
                QUANONEX.Scanner.Socket.SocketServerManager.Send_Single(connId, response.ToJson());
            }
            finally
            {
                // A refused request leaves the flag of the scan that is running.
                if (!refused)
                {
                    config_environment.scan_state = false;
                }
            }
        }
    }
}
