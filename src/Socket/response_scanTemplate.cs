/*
 * Reply with action "scanTemplate" giving the URL, name and full name of the scanned template for
 * a subject and batch.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_scanTemplate : response_base
    {
        public response_scanTemplate()
        {
            action = "scanTemplate";
        }
        public string batchNumber { get; set; }
        public string subjectCode { get; set; }
        public string url { get; set; }
        public string name { get; set; }
        public string full_name { get; set; }
    }
}
