/*
 * Maps one row of tb_file_info for SqlSugar: one scanned page with its file, its upload state, and
 * the exam and server it belongs to. fi_id is marked as primary key and identity, so SQLite's
 * autoincrement fills it on insert. fi_createTime is a DateTime here but a text column in the
 * schema, so it is stored in text form.
 */
using SqlSugar;
using System;

namespace QUANONEX.Scanner.Database
{
    /// <summary>
    /// 扫描的一页
    /// </summary>
    [SugarTable("tb_file_info")]
    public class tb_file_info
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int fi_id { get; set; }
        /// <summary>
        /// 试卷序号，正反面相同
        /// </summary>
        public long? fi_SN { get; set; }
        public int? fi_schema { get; set; }
        public int? fi_side { get; set; }
        public int? fi_paper_size { get; set; }
        public int? fi_zipId { get; set; }
        public int? fi_isTest { get; set; }
        /// <summary>
        /// 0 未上传 1 已上传 -1 上传失败
        /// </summary>
        public int? fi_upload_flag { get; set; }
        public long? fi_size { get; set; }
        public string fi_name { get; set; }
        public string fi_full_name { get; set; }
        public string fi_ext { get; set; }
        public DateTime? fi_createTime { get; set; }
        public string fi_accountId { get; set; }
        public string fi_examId { get; set; }
        public string fi_examPaperId { get; set; }
        public string fi_batchSeq { get; set; }
        public string fi_token { get; set; }
        public string fi_server_url { get; set; }
        public string fi_subjectCode { get; set; }
    }
}
