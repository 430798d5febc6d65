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
}
