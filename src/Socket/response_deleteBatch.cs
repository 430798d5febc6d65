/*
 * Reply to a delete-batch request. Both counters start at zero, so a run that stops early reports
 * only what it had done.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_deleteBatch:response_base
    {
        public response_deleteBatch()
        {
            action = "deleteBatch";
            picture_moved_number = 0;
            database_delete_number = 0;
        }
        public string subjectCode { get; set; }
        public string batchNumber { get; set; }
        public int picture_moved_number { get; set; }
        public int database_delete_number { get; set; }
    }
}
