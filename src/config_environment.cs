/*
 * Process-wide settings held in mutable static fields and read and written across the client. The
 * TWAIN setup reads scan_type, scan_ab, paper_size, use_source_ui and web_parameter. The socket
 * server clears scan_state when connections close and sends replies to current_invoker. Writes are
 * seen on the next read, including from thread-pool work started by socket messages.
 */
using System;

using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Common;

namespace QUANONEX.Scanner.Biz {

    public class config_environment {

        /// <summary>
        /// 扫描状态
        /// </summary>
        public static bool scan_state = false;

        /// <summary>
        /// 扫描状态 Socket
        /// </summary>
        public static bool scan_state_socket = false;

        /// <summary>
        /// 扫描类型
        /// </summary>
        public static ScanType scan_type = ScanType.Formal;

        public static ScanType scan_type2 = ScanType.Formal;

        /// <summary>
        /// 使用界面
        /// </summary>
        public static bool use_source_ui = false;

        /// <summary>
        /// 发出websocket指令端
        /// </summary>
        public static IntPtr current_invoker = IntPtr.Zero;

        /// <summary>
        /// 扫描参数
        /// </summary>
        public static cmd_startScan2 web_parameter {
            get;
            set;
        } = new cmd_startScan2();

        /// <summary>
        /// When true, set_AB turns on duplex; for non-formal scans it also means two transfers
        /// instead of one.
        /// </summary>
        public static bool scan_ab = true;

        public static PaperSize paper_size = PaperSize.A4;

        public static bool loading = false;
        public static string unique_client_id = string.Empty;

        public static string url_base = string.Empty;

        public static ResponseEntity<response_http_uploadImg2> on_error = null;
    }
}
