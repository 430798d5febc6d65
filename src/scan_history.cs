using System;

namespace QUANONEX.Scanner.Biz
{
    /// <summary>
    /// 记录一次批次扫描的状态
    /// </summary>
    public class scan_history
    {
        /// <summary>
        /// 上一次开始扫描的时间
        /// </summary>
        public DateTime last_start_time { get; set; }
        /// <summary>
        /// 本次批次扫描总共用时(秒)
        /// </summary>
        public string last_scan_elapse { get; set; }
        /// <summary>
        /// 总页数（面数）
        /// </summary>
        public int total_sum { get; set; }
        /// <summary>
        /// 扫描速度
        /// </summary>
        public int last_speed { get; set; }
    }
}
