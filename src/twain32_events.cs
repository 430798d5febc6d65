/*
 * Static handlers for the Twain32 engine's events, wired in biz_thread. SetupFileXferEvent chooses
 * each page's file name. FileXferEvent records history and hands the saved file to file_manager.
 * AcquireCompleted or AcquireError closes the scan history and reports a finish code.
 * config_environment.scan_state gates page handling: once it is false, the next page setup is
 * cancelled and reported as aborted.
 */
using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Common;
using Saraff.Twain;
using System;

namespace QUANONEX.Scanner.Biz
{
    public class twain32_events
    {
        // 扫描出现预料之外的错误
        public static void _twain32_AcquireError(object sender, Twain32.AcquireErrorEventArgs e)
        {
            string error = biz_twainException.get_TwainException_msg(e.Exception);

            LogManager.WriteLog(error);
            LogManager.WriteLog(e.Exception);

            config_environment.scan_state = false;
            biz_scanHistory.end_new();
            biz_scanFinish.Work(null, new ResponseEntity<response_http_uploadImg2>
            {
                Status = 0,
                Message = e.Exception.Message
            });
            // Finish codes passed to biz_scanFinishBatch.Work in these classes are 1 on
            // completion, 2 on a cancelled page, 3 on this error path, and 4 to 6 in Scan_pop.
            biz_scanFinishBatch.Work(3, true);
        }
        // 扫描仪设备事件通知事件发生
        public static void _twain32_DeviceEvent(object sender, Twain32.DeviceEventEventArgs e)
        {
        }
        // 成功传输一页时触发该事件。
        public static void _twain32_EndXfer(object sender, Twain32.EndXferEventArgs e)
        {
        }
        // 准备保存给定页面的图像。
        public static void _twain32_SetupFileXferEvent(object sender, Twain32.SetupFileXferEventArgs e)
        {
            if (checkCancel(e))
            {
                try
                {
                    if ((config_environment.scan_type == ScanType.Test_Panel_1_Side) || (config_environment.scan_type == ScanType.Test_Panel_2_Sides))
                    {
                        // Test scans get a .bmp name in dataDir built from month, day, hour,
                        // minute, second and millisecond; the name has no year.
                        e.FileName = config_manager.Get("dataDir") + System.IO.Path.DirectorySeparatorChar + string.Format("测试{0}.{1}", DateTime.Now.ToString("MMddHHmmssfff"), "bmp");
                    }
                    else
                    {
                        // Other scan types take their path from file_manager, which is given the
                        // engine. An exception is only logged and leaves e.FileName unchanged.
                        file_info fi = file_manager.get_file_info(engine);
                        e.FileName = fi.file_full_name;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.WriteLog(ex);
                }
            }
        }
        /// <summary>
        /// Returns scan_state. When it is false, the page transfer is cancelled, history closed,
        /// finish code 2 reported and an aborted scan sent, so clearing scan_state elsewhere is how
        /// a running scan is stopped.
        /// </summary>
        private static bool checkCancel(Twain32.SerializableCancelEventArgs e)
        {
            if (!config_environment.scan_state)
            {
                try
                {
                    e.Cancel = true;
                    biz_scanHistory.end_new();
                    biz_scanFinishBatch.Work(2, true);
                    biz_scanFinish.Work(null, new ResponseEntity<response_http_uploadImg2>
                    {
                        Status = 0,
                        Message = "扫描被中止"
                    });
                }
                catch (Exception ex)
                {
                    LogManager.WriteLog(ex);
                }
            }
            return config_environment.scan_state;
        }
        // 一页传输完成时触发该事件。
        public static void _twain32_XferDone(object sender, Twain32.XferDoneEventArgs e)
        {
        }
        // 扫描成功传输所有页时触发事件。
        public static void _twain32_AcquireCompleted(object sender, EventArgs e)
        {
            // As on the error path, scan_state is cleared and the history record closed before
            // completion is reported, so a client reacting to the notice sees the scanner idle.
            config_environment.scan_state = false;
            biz_scanHistory.end_new();
            biz_scanFinishBatch.Work(1, false);
        }
        // 将图像保存到文件时发生。
        public static void _twain32_FileXferEvent(object sender, Twain32.FileXferEventArgs e)
        {
            // Pages arriving after scan_state is cleared are neither added to history nor passed
            // to file_manager.
            if (config_environment.scan_state)
            {
                biz_scanHistory.add_history();
                file_manager.save(e.ImageFileXfer.FileName);
            }
        }

        /// <summary>
        /// Assigned only through Init, and stays null until biz_thread calls it.
        /// </summary>
        internal static Twain32 engine
        {
            get;
            private set;
        }

        public static void Init(Twain32 _engine)
        {
            engine = _engine;
        }
    }
}
