/*
 * Request that starts a scan, carrying the batch, subject, upload target, paper settings and exam
 * identifiers.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class cmd_startScan2 : cmd_base
    {
        /// <summary>
        /// Defaults set on construction: paperSize 4, zipId and isTest 0, and "0" for every string
        /// identifier. The int members not named here start at 0, and the remaining strings start
        /// as null.
        /// </summary>
        public cmd_startScan2()
        {
            paperSize = 4;
            schoolId = "0";
            zipId = 0;
            isTest = 0;
            accountId = "0";
            schoolId = "0";
            examId = "0";
            examPaperId = "0";
        }

        public int paperSchema { get; set; }
        public string isLocalConfig { get; set; }
        // 批次号
        public string batchNumber { get; set; }
        // 科目代号
        public string subjectCode { get; set; }
        // 授权码
        public string token { get; set; }
        // 上传地址
        public string uploadUrl { get; set; }
        // 上传JSON
        public string jsonParam { get; set; }
        // 试卷的纸张大小
        public int paperSize { get; set; }
        // 是否在测试
        public int isTest { get; set; }
        // 学校ID
        public string schoolId { get; set; }
        // docTypeId
        public int zipId { get; set; }
        // 考试Id
        public string examId { get; set; }
        // 试卷Id
        public string examPaperId { get; set; }
        // 支持老的通知字段
        public string accountId { get; set; }
        public int dpi = 0;
        public int useDriveUI { get; set; }
        public int isColor { get; set; }
    }
}
