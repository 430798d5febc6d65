/*
 * Keeps process-wide scan statistics in static fields guarded by one lock. A batch opens with
 * start_new, each scanned page calls add_history, and end_new closes the batch. get_history can be
 * called at any time to read a snapshot. Totals build up across batches, while the latest counters
 * reset on every start_new.
 */
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Database;
using System;

namespace QUANONEX.Scanner.Biz
{
    public class biz_scanHistory
    {
        static int total_sum = 0;
        static double total_seconds = 0;
        static double batch_seconds = 0;

        static int latest_sum = 0;
        /// <summary>
        /// Midnight of the startup day marks that no batch has started yet; get_history checks for
        /// this value.
        /// </summary>
        static DateTime latest_start_time = DateTime.Now.Date;
        static DateTime latest_end_time = DateTime.Now;

        static bool on_scan = false;

        static Object lockObj = new Object();


        public static void start_new()
        {
            lock (lockObj)
            {
                latest_start_time = DateTime.Now;
                latest_sum = 0;

                on_scan = true;
            }
        }

        public static void add_history()
        {
            lock (lockObj)
            {
                total_sum++;
                latest_sum++;

                double seconds = (DateTime.Now - latest_start_time).TotalSeconds;
                // Running time including the batch in progress, e.g. 120 s from earlier batches
                // plus 30 s so far gives 150.
                batch_seconds = total_seconds + seconds;

            }
        }

        public static void end_new()
        {
            lock (lockObj)
            {
                on_scan = false;

                latest_end_time = DateTime.Now;

                double seconds = (latest_end_time - latest_start_time).TotalSeconds;

                // Only completed batches are added here, so add_history can add the live part
                // without counting it twice.
                total_seconds += seconds;
            }
        }


        public static scan_history get_history()
        {
            scan_history h = new scan_history();

            lock (lockObj)
            {
                double all_seconds = 0;
                double speed = 0;

                if (on_scan)
                {
                    all_seconds = (DateTime.Now - latest_start_time).TotalSeconds;
                }
                else
                {
                    // No batch has run yet, so speed stays 0 and there is no division by zero
                    // seconds.
                    if (latest_start_time == DateTime.Now.Date)
                    {
                        all_seconds = 0;
                        speed = 0;
                    }
                    else
                    {
                        all_seconds = (latest_end_time - latest_start_time).TotalSeconds;
                        // Pages per second of the last batch, e.g. 90 pages over 30 s gives 3.
                        speed = latest_sum / all_seconds;
                    }
                }

                h.total_sum = total_sum;
                h.last_start_time = latest_start_time;
                h.last_scan_elapse = SecondToHour(all_seconds);
                h.last_speed = (int)speed;

                // Speeds under one page per second truncate to 0, and so does the speed while a
                // batch is running; both are shown as 1.
                if (h.last_speed == 0)
                {
                    h.last_speed = 1;
                }
            }


            return h;
        }

        private static string SecondToHour(double time)
        {
            string result = "";
            int hh = 0;  //时
            int mm = 0;  //分
            int ss = 0;  //秒

            // Example: 3725 s becomes 62 min 5 s, then 1 h 2 min 5 s.
            ss = Convert.ToInt32(time);
            if (ss >= 60)
            {
                mm = ss / 60;
                ss = ss % 60;
            }
            if (mm >= 60)
            {
                hh = mm / 60;
                mm = mm % 60;
            }

            if (hh == 0)
            {
                result = mm.ToString() + "分钟" + ss.ToString() + "秒";
            }
            else
            {
                result = hh.ToString() + "小时" + mm.ToString() + "分钟" + ss.ToString() + "秒";
            }

            return result;
        }
    }
}
