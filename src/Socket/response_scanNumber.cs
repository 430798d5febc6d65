/*
 * Notice with action "scanNumber" carrying a count for one subject and batch.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_scanNumber : response_base
    {
        public response_scanNumber()
        {
            action = "scanNumber";
        }

        public int number { get; set; }
        public string batchNumber { get; set; }
        public string subjectCode { get; set; }
    }
}
