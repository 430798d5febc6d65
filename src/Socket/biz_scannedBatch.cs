/*
 * Keeps the set of batch ids seen during scanning in a concurrent dictionary used only for its
 * keys. It can turn them into a scannedBatch command whose zipId is the comma-joined key list.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_scannedBatch
    {
        /// <summary>
        /// 目前扫描到的批次集合
        /// </summary>
        public static ConcurrentDictionary<string, string> dic_scanned_batch_list = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Duplicates are ignored, so each batch id appears once.
        /// </summary>
        public static void add_batch(string batch)
        {
            if (dic_scanned_batch_list.ContainsKey(batch) == false)
            {
                dic_scanned_batch_list[batch] = string.Empty;//这里赋值意思不大，为了强制刷新
            }
        }

        public static void Work()
        {
            Task.Run(() =>
            {
                //先睡一会，强行等待，让扫描任务先发起
                System.Threading.Thread.Sleep(2000);
                while (true)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            });
        }

        private static cmd_scannedBatch get_cmd()
        {
            cmd_scannedBatch result = new cmd_scannedBatch();
            result.action = "scannedBatch";
            result.param = new subcmd_scannedBatch();
            result.param.zipId = get_batch();
            return result;
        }

        private static string get_batch()
        {
            string result = string.Empty;

            // Example: keys A and B give ",A,B", and the Substring drops the leading comma to give
            // "A,B"; an empty set gives an empty string. Key order follows dictionary enumeration,
            // which is not guaranteed to match insertion order.
            foreach (var item in dic_scanned_batch_list)
            {
                result += "," + item.Key;
            }
            if (result.Length > 0)
            {
                result = result.Substring(1);
            }
            return result;
        }
    }
}
