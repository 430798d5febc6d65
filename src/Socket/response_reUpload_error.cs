/*
 * Notice with action "reUploadError" naming the subject and batch whose re-upload failed.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_reUpload_error : response_base
    {
        public response_reUpload_error()
        {
            action = "reUploadError";
        }
        public string subjectCode { get; set; }
        public string batchNumber { get; set; }
    }
}
