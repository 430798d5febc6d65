/*
 * Defines the message shapes for a scan session. A start-scan command carries one parameter object
 * holding exam, paper, batch, school, account and scanner settings. An upload-image response
 * carries a marker for each page. A delegate type hands over a changed scanner as an asynchronous
 * call that returns a response entity. The nested objects for response data and scanner settings
 * are created in constructors, so a freshly built instance starts with them non-null.
 */
using System.Threading.Tasks;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_http_uploadImg: response_base
    {
        public response_http_uploadImg()
        {
            // Created up front so a new response already holds a marker object, though the setter
            // can still replace it, including with null.
            data = new subResponse_http_uploadImg();          
        }
        public subResponse_http_uploadImg data { get; set; }
        public string data_string { get; set; }
    }

    public class subResponse_http_uploadImg
    {
        public string uniquePageMarker { get; set; }
    }
    /// <summary>
    /// Unlike data and scannerParams, param is not created in a constructor, so it stays null until
    /// something assigns it.
    /// </summary>
    public class cmd_startScan : cmd_base
    {
        public subCmd_startScan param { get; set; }
    }

    public class subCmd_startScan
    {
        public subCmd_startScan()
        {
            // Pre-created so paperSchema and paperSize can be set on a new command without first
            // assigning a settings object.
            scannerParams = new subCmd_page_startScan();
        }
        /// <summary>
        /// 考试ID
        /// </summary>
        public string examId { get; set; }
        /// <summary>
        /// 试卷ID
        /// </summary>
        public string examPaperId { get; set; }
        /// <summary>
        /// 压缩方式ID
        /// </summary>
        public int zipId { get; set; }
        /// <summary>
        /// 批次
        /// </summary>
        public string batchSeq { get; set; }
        /// <summary>
        /// 是否是测试 0 正式 1 测试
        /// </summary>
        public int isTest { get; set; }
        /// <summary>
        /// 本地保存方式
        /// </summary>
        public string isLocalConfig { get; set; }

        /// <summary>
        /// 当前账户ID
        /// </summary>
        public string accountId { get; set; }
        /// <summary>
        /// 当前token
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// 域名Url
        /// </summary>
        public string domainUrl { get; set; }

        /// <summary>
        /// 学校Id
        /// </summary>
        public string schoolId { get; set; }

        /// <summary>
        /// 扫描仪参数
        /// </summary>
        public subCmd_page_startScan scannerParams { get; set; }
        /// <summary>
        /// 扫描的自定义数据
        /// </summary>
        public string jsonParam { get; set; }
    }

    public class subCmd_page_startScan
    {
        public int paperSchema { get; set; }
        public int paperSize { get; set; }
    }

    /// <summary>
    /// 更改扫描仪信息
    /// </summary>
    public delegate Task<ResponseEntity> del_change_scanner(Device_Scanner scanner);
}
