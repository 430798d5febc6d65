/*
 * Notice with action "failNumber" giving a count for one batch.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_failNumber : response_base
    {
        public response_failNumber()
        {
            action = "failNumber";
        }
        public int number { get; set; }
        public string batchNumber { get; set; }
    }
}
