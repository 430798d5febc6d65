/*
 * Builds the pushCompletedScan command. The batch number and zipId come from the caller, and
 * completedAmount is counted by biz_db for that batch, zip and the current web_parameter's
 * paperSchema.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_pushCompletedScan
    {
        public static void Work()
        {
        }

        private static cmd_pushCompletedScan get_cmd(string batchNumber, int zipId)
        {
            cmd_pushCompletedScan result = new cmd_pushCompletedScan();
            result.action = "pushCompletedScan";
            result.param = new subCmd_pushCompletedScan();
            result.param.batchNumber = batchNumber;
            result.param.zipId = zipId;
            result.param.completedAmount = new biz_db().get_count_by_seq(batchNumber, zipId,config_environment.web_parameter.paperSchema);
            return result;
        }
    }
}
