/*
 * Notice with action "uploadNumber" carrying a count for one batch.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_uploadNumber : response_base
    {
        public response_uploadNumber()
        {
            action = "uploadNumber";
        }

        public int number { get; set; }
        public string batchNumber { get; set; }
    }
}
