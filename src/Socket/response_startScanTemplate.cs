/*
 * Reply with action "startScanTemplate" whose data is a cmd_scanTemplate.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_startScanTemplate:response_base
    {
        public response_startScanTemplate()
        {
            action = "startScanTemplate";
        }
        public cmd_scanTemplate data { get; set; }
    }
}
