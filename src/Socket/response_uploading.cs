/*
 * Notice with action "uploading" naming the subject and batch involved.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_uploading : response_base
    {
        public response_uploading()
        {
            action = "uploading";
        }

        public string subjectCode { get; set; }
        public string batchNumber { get; set; }
    }
}
