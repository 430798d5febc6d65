/*
 * Request to upload a batch again, with its upload URL, a token and a JSON parameter string.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class cmd_reUpload : cmd_base
    {
        public string subjectCode { get; set; }
        public string batchNumber { get; set; }
        public string uploadUrl { get; set; }
        public string token { get; set; }
        public string jsonParam { get; set; }
    }
}
