/*
 * Appends time-stamped entries to a daily log file in the Log folder beside the program.
 * LogManager_Lock writes the same entries one at a time, for the upload threads.
 */
using System;
using System.IO;

namespace QUANONEX.Scanner.Common
{
    public class LogManager
    {
        public static void WriteLog(string msg)
        {
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
            catch (Exception)
            {
                // 日志写入失败不影响业务
            }
        }

        public static void WriteLog(Exception ex)
        {
            WriteLog(ex.ToString());
        }
    }

    public class LogManager_Lock
    {
        private static readonly object lockObj = new object();

        public static void WriteLog(string msg)
        {
            lock (lockObj)
            {
                LogManager.WriteLog(msg);
            }
        }

        public static void WriteLog(Exception ex)
        {
            lock (lockObj)
            {
                LogManager.WriteLog(ex);
            }
        }
    }
}
