/*
 * Handles startScan. Work replies 509 while scan_state is true and 510 while the upload queue is
 * not empty; otherwise it runs work_detail and replies 200 on Status 1, or the failing Status and
 * message. work_detail takes the current scanner and stores the scan settings in
 * config_environment, with the request itself as web_parameter. It then applies dpi and paper
 * size, prepares file_manager, and raises on_startScan with the upload URL and on_http_notify2
 * with an uploading notice. Finally it awaits the TWAIN scan. The reply always echoes the request.
 */
using QUANONEX.Scanner.Common;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace QUANONEX.Scanner.Biz.Socket
{
    /// <summary>
    /// 启动扫描
    /// </summary>
    public class biz_startScan
    {
        /// <summary>
        /// 启动扫描时的动作
        /// </summary>
        public static del_http_notify2 on_http_notify2;

        /// <summary>
        /// 启动扫描时的动作
        /// </summary>
        public static del_notify_startScan on_startScan;

        /// <summary>
        /// This is async void: the socket dispatcher returns at the first await, and the reply is
        /// only sent once the whole scan task has finished.
        /// </summary>
        public static async void Work(IntPtr connId, cmd_startScan2 data)
        {
            response_startScan response = new response_startScan();
            if (config_environment.scan_state == false)
            {
                // New scans are refused until the upload queue has drained.
                if (http_manager.check_is_queue_empty())
                {
                    ResponseEntity result = await work_detail(connId, data);
                    if (result.Status == 1)
                    {
                        response.code = 200;
                        response.msg = "启动扫描成功";
                    }
                    else
                    {
                        // Status is passed through as the code, for example 501 after a TWAIN
                        // exception or 509 when no scanner is found.
                        response.code = result.Status;
                        response.msg = result.Message;
                    }
                }
                else
                {
                    response.code = 510;
                    response.msg = "启动扫描失败，上传正在进行中";
                }
            }
            else
            {
                response.code = 509;
                response.msg = "扫描仪正在使用中";
            }
            response.data = data;
            QUANONEX.Scanner.Socket.SocketServerManager.Send_Single(connId, response.ToJson());
        }

        private static async Task<ResponseEntity> work_detail(IntPtr connId, cmd_startScan2 data)
        {
            ResponseEntity result = new ResponseEntity();

            try
            {
                Device_Scanner scanner = scanner_manager.get_current();
                // A null current scanner yields 509 without touching any settings.
                if (scanner != null)
                {
                    config_environment.scan_type2 = ScanType.Formal;
                    config_environment.scan_type = biz_environment.get_scan_type(0);
                    config_environment.scan_ab = biz_environment.get_ab(data.paperSchema);
                    config_environment.paper_size = biz_environment.get_paper_size(3);
                    // The request object itself becomes web_parameter, so later changes, such as
                    // stopScan setting examPaperId to "0", are written into it.
                    config_environment.web_parameter = data;
                    config_environment.current_invoker = connId;
                    config_environment.use_source_ui = data.useDriveUI == 1;
                    // A dpi of 0 or less keeps the scanner's current resolution.
                    if (data.dpi > 0)
                    {
                        scanner.resolution = data.dpi;
                    }
                    scanner.setPaperSize(config_environment.paper_size);

                    file_manager.Init(data);
                    // Both delegates must be assigned before startScan arrives. A null one throws,
                    // the scan is not started, and the generic catch returns 509.
                    on_startScan(data.uploadUrl);

                    response_uploading response = new response_uploading();
                    // Read back from web_parameter, which at this point is the request itself.
                    response.batchNumber = config_environment.web_parameter.batchNumber;
                    response.subjectCode = config_environment.web_parameter.subjectCode;
                    on_http_notify2(JsonConvert.SerializeObject(response));

                    // The reply to the client waits for this call to complete.
                    result = await engine_twain32.Engine.Scan(scanner);
                }
                else
                {
                    result.Status = 509;
                    result.Message = "未找到指定的扫描仪";
                }
            }
            catch (Saraff.Twain.TwainException te)
            {
                // Cleared so a TWAIN failure does not leave later startScan requests refused as
                // busy.
                config_environment.scan_state = false;
                LogManager.WriteLog(te);
                result.Message = biz_twainException.get_TwainException_msg(te);
                if (te.ConditionCode.Equals(Saraff.Twain.TwCC.OperationError))
                {
                    result.Status = 501;//操作中断
                }
                else
                {
                    result.Status = 501;//操作中断
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(ex);
                result.Status = 509;
                result.Message = ex.Message;
            }
            return result;
        }

        private static async Task<ResponseEntity> work_detail_test(IntPtr connId, cmd_startScan2 data)
        {
            ResponseEntity result = new ResponseEntity();

            try
            {
                config_environment.scan_type2 = ScanType.Formal;
                config_environment.scan_type = biz_environment.get_scan_type(0);
                config_environment.scan_ab = biz_environment.get_ab(data.paperSchema);
                config_environment.paper_size = biz_environment.get_paper_size(4);
                config_environment.use_source_ui = data.isLocalConfig == "1";
                config_environment.web_parameter = data;
                config_environment.current_invoker = connId;
                config_environment.scan_state = true;
                file_manager.Init(data);

                response_uploading response = new response_uploading();
                response.batchNumber = config_environment.web_parameter.batchNumber;
                response.subjectCode = config_environment.web_parameter.subjectCode;
                on_http_notify2(JsonConvert.SerializeObject(response));

                string source_format = @"D:\test2\1\{0}.jpg";
                for (int i = 1; i <= 5; i++)
                {
                    file_info fileInfo = file_manager.get_file_info2();
                    string file = fileInfo.file_full_name.Replace(".bmp", ".jpg");
                    string source = string.Format(source_format, i.ToString());
                    System.IO.File.Copy(source, file);
                    fileInfo.file_full_name = file;
                    fileInfo.file_name = fileInfo.file_name.Replace(".bmp", ".jpg");
                    fileInfo.file_ext = "jpg";
                    file_manager.dic_file_list[file] = fileInfo;
                    file_manager.save(file);
                }

                result.Status = 1;
                result.Message = "okk";
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(ex);
                result.Status = 509;
                result.Message = ex.Message;
            }
            finally
            {
                config_environment.scan_state = false;
            }

            return result;
        }
    }
}
