/*
 * Bundles one file record with the server's reply and the upload kind; the uploader reads the
 * reply's status to decide when, and whether, to send the record.
 */
using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Database;

namespace QUANONEX.Scanner.Biz
{
    public class upload_item
    {
        /// <summary>
        /// 数据
        /// </summary>
        public tb_file_info entity { get; set; }
        /// <summary>
        /// 服务器返回
        /// </summary>
        public ResponseEntity<response_http_uploadImg2> result { get; set; }

        /// <summary>
        /// 上传类型
        /// 补传上传？普通上传
        /// </summary>
        public upload_type_enum upload_type { get; set; }
    }
}
