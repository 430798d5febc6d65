/*
 * Notice with action "uploadFinish" carrying scanned, uploaded and failed counts for one subject
 * and batch.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_uploadFinish : response_base
    {
        public response_uploadFinish()
        {
            action = "uploadFinish";
        }

        public string subjectCode { get; set; }

        public string batchNumber { get; set; }

        public int scanNumber { get; set; }

        public int uploadNumber { get; set; }

        public int failedNumber { get; set; }
    }
}
