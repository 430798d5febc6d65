using QUANONEX.Scanner.Common;
using System;
using System.Diagnostics;

namespace QUANONEX.Scanner.Biz
{
    public class biz_dynam
    {
        /// <summary>
        /// Ends the Dynamsoft TWAIN service processes, which hold a scanner source while they run.
        /// </summary>
        public static void kill_process()
        {
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    if (process.ProcessName.StartsWith("Dynamsoft", StringComparison.OrdinalIgnoreCase))
                    {
                        process.Kill();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.WriteLog(ex);
                }
            }
        }
    }
}
