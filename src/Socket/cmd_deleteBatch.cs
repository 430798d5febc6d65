/*
 * Request naming the subject code and batch number of a batch to delete.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class cmd_deleteBatch : cmd_base
    {
        public string subjectCode { get; set; }
        public string batchNumber { get; set; }
    }
}
