using System;

namespace QUANONEX.Scanner.Biz
{
    /// <summary>
    /// Summary of the most recent scan run.
    /// </summary>
    public class scan_history
    {
        /// <summary>
        /// Every field keeps its default until set: the minimum DateTime, a null elapsed string and
        /// zero counts.
        /// </summary>
        public scan_history()
        {
		}


		/// <summary>
		/// 开始扫描时间
		/// </summary>
		public DateTime last_start_time { get; set; }

        /// <summary>
        /// PC端扫描耗时
        /// </summary>
        public string last_scan_elapse { get; set; }

        /// <summary>
        /// 扫描总数
        /// </summary>
        public int total_sum { get; set; }

        /// <summary>
        /// 上次扫描速度
        /// </summary>
        public int last_speed { get; set; }
    }
}
