/*
 * Handles the changeScan socket command. While no scan is running, it looks up the scanner named
 * in the request and hands it to the change_scanner delegate, then replies on the same connection.
 * work_detail turns every outcome, exceptions included, into a ResponseEntity. Work maps a Status
 * of 1 to code 200 and anything else to 509 with the entity's message.
 */
using QUANONEX.Scanner.Common;
using System;
using System.Threading.Tasks;

namespace QUANONEX.Scanner.Biz.Socket
{
    /// <summary>
    /// 切换当前选择的扫描仪
    /// </summary>
    public class biz_changeScan
    {
        /// <summary>
        /// 设置当前扫描仪
        /// </summary>
        public static del_change_scanner change_scanner;

        public static async void Work(IntPtr connId, cmd_changeScan data)
        {
            response_changeScan response = new response_changeScan();
            ResponseEntity result = await work_detail(connId, data);
            if (result.Status == 1)
            {
                response.code = 200;
                response.msg = "成功";
            }
            else
            {
                response.code = 509;
                response.msg = result.Message;
            }
            QUANONEX.Scanner.Socket.SocketServerManager.Send_Single(connId, response.ToJson());
        }

        private static async Task<ResponseEntity> work_detail(IntPtr connId, cmd_changeScan data)
        {
            ResponseEntity result = new ResponseEntity();

            try
            {
                // A scanner cannot be switched while scan_state is true, so a running scan keeps
                // its device.
                if (config_environment.scan_state == false)
                {
                    Device_Scanner scanner = scanner_manager.get_scanner(data.param.deviceName);
                    if (scanner != null)
                    {
                        if (change_scanner != null)
                        {
                            result = await change_scanner.Invoke(scanner);
                        }
                    }
                    else
                    {
                        result.Status = 509;
                        result.Message = "未找到指定的扫描仪";
                    }
                }
                else
                {
                    result.Status = 509;
                    result.Message = "扫描仪正在使用中";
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
