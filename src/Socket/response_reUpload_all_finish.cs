/*
 * Notice with action "reUploadFinish" for a subject and batch, carrying a total number and a
 * failedNumber count.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_reUpload_all_finish : response_base
    {
        public response_reUpload_all_finish()
        {
            action = "reUploadFinish";
        }
        public string subjectCode { get; set; }
        public string batchNumber { get; set; }
        public int number { get; set; }
        public int failedNumber { get; set; }
    }
}
