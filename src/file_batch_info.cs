/*
 * Extends cmd_startScan2 with two counters, current side and current page, which a new instance
 * sets to 1.
 */
using QUANONEX.Scanner.Biz.Socket;

namespace QUANONEX.Scanner.Biz
{
    public class file_batch_info:cmd_startScan2
    {
        public file_batch_info()
        {
            // Both counters count from one, not zero.
            current_side = 1;

            current_page = 1;
        }

        /// <summary>
        /// 当前正反面
        /// </summary>
        public int current_side { get; set; }

        /// <summary>
        /// 当前页数
        /// </summary>
        public int current_page { get; set; }
    }
}
