/*
 * Per-file notice with action "finish", giving the file index as a string and an integer upload
 * state for a subject and batch.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_reUpload_single_finish : response_base
    {
        public response_reUpload_single_finish()
        {
            action = "finish";
        }
        public string fileIndex { get; set; }
        public int uploadState { get; set; }

        public string subjectCode { get; set; }
        public string batchNumber { get; set; }
    }
}
