/*
 * Holds the per-file data passed along while a sheet is scanned: its path parts plus the current
 * side and page of a two-sided scan, built on the scan command's fields.
 */
using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Database;
using Newtonsoft.Json;
using SqlSugar;
using System.Collections.Concurrent;

namespace QUANONEX.Scanner.Biz
{
    public class file_info:file_batch_info
    {
        /// <summary>
        /// 文件绝对路径
        /// </summary>
        public string file_full_name { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string file_name { get; set; }

        /// <summary>
        /// 文件目录
        /// </summary>
        public string file_path { get; set; }

        /// <summary>
        /// 文件扩展名
        /// </summary>
        public string file_ext { get; set; }

        public long SN { get; set; }
    }

    /// <summary>
    /// 针对2面扫描的文件
    /// </summary>
    public class file_batch_info: cmd_startScan2
    {
        /// <summary>
        /// Every new object starts at side 1, page 1, so a fresh record points at the first face of
        /// the first page until the scan moves it on.
        /// </summary>
        public file_batch_info()
        {
            current_side = 1;
            current_page = 1;         
            
        }
        /// <summary>
        /// 当前面
        /// </summary>
        public int current_side { get; set; }

        /// <summary>
        /// 当前页
        /// </summary>
        public int current_page { get; set; }
    }
}
