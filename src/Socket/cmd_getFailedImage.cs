/*
 * Request for failed-image counts of one subject over a list of batches.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class cmd_getFailedImage : cmd_base
    {
        public string subjectCode { get; set; }
        public string[] batchList { get; set; }
    }
}
