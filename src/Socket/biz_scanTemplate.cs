/*
 * Starts a template scan for the scanTemplate command. Work refuses with 509 while scan_state is
 * true. Otherwise work_detail sets the shared scan settings from the request, installs a
 * cmd_startScan2 built from the template fields as web_parameter, prepares file_manager with it,
 * and awaits Engine.Scan on the current scanner. The reply echoes the request and carries 200 on
 * Status 1, or the failing Status and message otherwise. Unlike startScan, the upload queue is not
 * checked and no start notifications are raised.
 */
using System;
using System.Threading.Tasks;
using static QUANONEX.Scanner.Biz.engine_twain32;
using QUANONEX.Scanner.Common;
using Saraff.Twain;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_scanTemplate
    {
        /// <summary>
        /// This is async void: the reply is sent only after the scan task completes, and an
        /// exception thrown after the await would not return to the caller.
        /// </summary>
        public static async void Work(IntPtr connId, cmd_scanTemplate data)
        {
            response_startScanTemplate response = new response_startScanTemplate();
            if (config_environment.scan_state == false)
            {
                ResponseEntity result = await work_detail(connId, data);
                if (result.Status == 1)
                {
                    response.code = 200;
                    response.msg = "启动扫描成功";
                }
                else
                {
                    response.code = result.Status;
                    response.msg = result.Message;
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

        private static async Task<ResponseEntity> work_detail(IntPtr connId, cmd_scanTemplate data)
        {
            ResponseEntity result = new ResponseEntity();

            try
            {
                Device_Scanner scanner = scanner_manager.get_current();
                if (scanner != null)
                {
                    config_environment.scan_type2 = ScanType.ScanTemplate;
                    config_environment.scan_type = biz_environment.get_scan_type(0);
                    config_environment.scan_ab = biz_environment.get_ab(data.paperSchema);
                    config_environment.paper_size = biz_environment.get_paper_size(3);
                    config_environment.current_invoker = connId;
                    config_environment.use_source_ui = data.useDriveUI == 1;
                    // A dpi of 0 or less keeps the scanner's current resolution.
                    if (data.dpi > 0)
                    {
                        scanner.resolution = data.dpi;
                    }
                    // Uses the paper_size set just above.
                    scanner.setPaperSize(config_environment.paper_size);

                    // Only batch, subject and paper schema come from the template request; the
                    // other web parameters are left unset here.
                    cmd_startScan2 fake = new cmd_startScan2();
                    fake.batchNumber = data.batchNumber;
                    fake.subjectCode = data.subjectCode;
                    fake.paperSchema = data.paperSchema;
                    fake.isLocalConfig = "0";
                    // Replacing web_parameter makes the heartbeat, stopScan and scanFinishBatch
                    // read this template's values.
                    config_environment.web_parameter = fake;
                    file_manager.Init(fake);
                    result = await Engine.Scan(scanner);
                }
                else
                {
                    result.Status = 509;
                    result.Message = "未找到指定的扫描仪";
                }
            }
            catch (TwainException te)
            {
                // Cleared so a failed TWAIN start does not leave Work refusing later requests as
                // busy.
                config_environment.scan_state = false;
                LogManager.WriteLog(te);
                result.Message = biz_twainException.get_TwainException_msg(te);
                if (te.ConditionCode.Equals(TwCC.OperationError))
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
    }
}
