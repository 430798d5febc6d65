using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Database;

namespace QUANONEX.Scanner.Biz
{
    /// <summary>
    /// Pairs a stored file record with the server's upload response and the kind of upload.
    /// </summary>
    public class upf 
    {
        /// <summary>
        /// 账号账套文件的实体
        /// </summary>
        public tb_file_info entity { get; set; }

        /// <summary>
        /// 服务器存储的返回体
        /// </summary>
        public ResponseEntity<response_http_uploadImg2> result { get; set; }

        /// <summary>
        /// 上传类型
        /// </summary>
        public upload_type_enum upload_type { get; set; }
    }
}
