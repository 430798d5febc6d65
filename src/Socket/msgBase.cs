/*
 * Defines the JSON message shapes exchanged over the socket. Incoming commands and outgoing pushes
 * derive from cmd_base, and replies derive from response_base. Both serialize themselves through
 * msg_base.ToJson with Newtonsoft defaults, so property names appear as written and unset
 * properties appear as null. Reply classes fix their action in the constructor, while pushed
 * commands get it from the builder that creates them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class msg_base
    {
        public string ToJson()
        {
            // Serializes the runtime type, so derived properties such as param or data are
            // included.
            return JsonConvert.SerializeObject(this);
        }
    }

    public class cmd_changeScan : cmd_base
    {
        /// <summary>
        /// Carries the device name that biz_changeScan looks up with scanner_manager.get_scanner.
        /// </summary>
        public subCmd_changeScan param { get; set; }
    }

    public class subCmd_changeScan
    {
        public string deviceName { get; set; }
    }

    /// <summary>
    /// 成批扫描工具完成扫描每批试卷时发送扫描批次信息 JTWS2_SCAN_SCANNEDBATCH
    /// </summary>
    public class cmd_scannedBatch : cmd_base
    {
        public subcmd_scannedBatch param { get; set; }
    }

    public class subcmd_scannedBatch
    {
        /// <summary>
        /// Holds the comma-joined batch ids from biz_scannedBatch as one string.
        /// </summary>
        public string zipId { get; set; }
    }

    /// <summary>
    /// 扫描工具扫描每张试卷后发送试卷扫描信息
    /// </summary>
    public class cmd_scanFinish : cmd_base
    {
        /// <summary>
        /// Filled by biz_scanFinish from the file entity or from web_parameter.
        /// </summary>
        public subCmd_scanFinish param { get; set; }
        public int code { get; set; }
        public string msg { get; set; }
    }

    public class subCmd_scanFinish
    {
        public int? isTest { get; set; }
        public string examId { get; set; }
        public string examPaperId { get; set; }
        public string accountId { get; set; }
        public int? zipId { get; set; }

        /// <summary>
        /// The builders in biz_scanFinish leave this unset, so it is sent as null.
        /// </summary>
        public string uniquePageMarker { get; set; }
    }

    /// <summary>
    /// 成批扫描工具上传每张试卷后发送上传成功数信息 JTWS2_SCAN_PUSHCOMPLETEDSCAN
    /// </summary>
    public class cmd_pushCompletedScan : cmd_base
    {
        public subCmd_pushCompletedScan param { get; set; }
    }

    public class subCmd_pushCompletedScan
    {
        public int zipId { get; set; }
        public string batchNumber { get; set; }
        /// <summary>
        /// Counted by biz_db.get_count_by_seq for the batch, zip and paper schema.
        /// </summary>
        public int completedAmount { get; set; }
    }

    /// <summary>
    /// 成批扫描工具完成一批次试卷扫描后 发送扫描结果信息  JTWS2_SCAN_SCANFINISHBATCH
    /// </summary>
    public class cmd_scanFinishBatch : cmd_base
    {
        public subCmd_scanFinishBatch param { get; set; }
    }

    public class subCmd_scanFinishBatch
    {
        /// <summary>
        /// Taken from web_parameter; stays 0 when there is none.
        /// </summary>
        public int zipId { get; set; }
        public int stopStatus { get; set; }//1：正常完成  2：异常中断   3异常中断 并且web端未启动扫描完成的
        public int isTest { get; set; }
    }

    /// <summary>
    /// stopScan and checkHeartBeat need only the action, so their commands add no fields.
    /// </summary>
    public class cmd_stopScan : cmd_base
    {
    }

    /// <summary>
    /// 发送心跳
    /// </summary>
    public class cmd_checkHeartBeat : cmd_base
    {
    }

    //----------------------------------------------------http请求对象
    class request_http_uploadImg
    {
        public string token { get; set; }
        public int fileCount { get; set; }
        public int? isTest { get; set; }
        public int? zipId { get; set; }
        public string examId { get; set; }
        public string examPaperId { get; set; }
        public int? completedAmount { get; set; }
        public string schoolId { get; set; }
        public string accountId { get; set; }//--学员ID
        public string batchNumber { get; set; }//--批次号
        public string schema { get; set; }//--是否为双页true=doubel ,null / 其他=single
        /// <summary>
        /// Each entry holds only a file name.
        /// </summary>
        public List<subRequest_http_uploadImg> fileMetaInfo { get; set; }
    }

    class subRequest_http_uploadImg
    {
        public string fileName { get; set; }
    }

    //---------------------------------------------------普通回复
    public class response_base : msg_base
    {
        /// <summary>
        /// Every reply starts with code 200, and handlers overwrite it on failure.
        /// </summary>
        public response_base()
        {
            code = 200;
        }

        public string action { get; set; }
        public int code { get; set; }
        public string msg { get; set; }
    }

    /// <summary>
    /// 每张试卷 完成扫描后返回
    /// </summary>
    public class response_scanFinish : response_base
    {
        public response_scanFinish()
        {
            action = "scanFinish";
        }
    }

    /// <summary>
    /// 成批扫描工具完成扫描每批试卷时发送扫描批次信息 JTWS2_SCAN_SCANNEDBATCH
    /// </summary>
    public class response_scannedBatch : response_base
    {
        public response_scannedBatch()
        {
            action = "scannedBatch";
        }
    }

    public class response_pushCompletedScan:response_base
    {
        public response_pushCompletedScan()
        {
            action = "pushCompletedScan";
        }
    }

    public class response_scanFinishBatch : response_base
    {
        public response_scanFinishBatch()
        {
        }
    }

    public class response_error : response_base
    {
        public response_error(string msg)
        {
            // Errors carry code 500 whatever their cause.
            action = "error";
            code = 500;
            this.msg = msg;
        }
    }

    public class response_checkHeartBeat : response_base
    {
        public response_checkHeartBeat()
        {
            action = "checkHeartBeat";
            // Default text; biz_checkHeartBeat replaces it with the engine message.
            msg = "请求成功！";
        }

        public response_status data { get; set; }
    }

    public class response_status
    {
        public int status { get; set; }
        public string uniqueClient { get; set; }
        /// <summary>
        /// Left null unless biz_checkHeartBeat finds a web_parameter.
        /// </summary>
        public string examPaperId { get; set; }
    }

    public class response_changeScan : response_base
    {
        public response_changeScan()
        {
            action = "changeScan";
        }
    }

    public class response_stopScan : response_base
    {
        public response_stopScan()
        {
            action = "stopScan";
            // Default success text; biz_stopScan overwrites msg and code only when building the
            // reply throws.
            msg = "停止扫描成功";
        }

        public response_stopScanSub param { get; set; }
    }

    public class response_stopScanSub
    {
        public string examId { get; set; }
        public string examPaperId { get; set; }
        /// <summary>
        /// Count from get_count_by_seq; stays 0 when there is no web_parameter or the count fails.
        /// </summary>
        public int scanCount { get; set; }
    }

    public class response_startScan : response_base
    {
        public response_startScan()
        {
            action = "startScan";
        }

        /// <summary>
        /// Echo of the request, sent back whatever the outcome.
        /// </summary>
        public cmd_startScan2 data { get; set; }
    }

    public class response_getScannerList : response_base
    {
        public response_getScannerList()
        {
            action = "getScannerList";
            msg = "请求成功！";
        }

        /// <summary>
        /// The list from scanner_manager.Scanner_List, with isChoose set by biz_getScannerList.
        /// </summary>
        public List<Device_Scanner> data { get; set; }
    }
}
