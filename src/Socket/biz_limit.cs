/*
 * Throttles each action name separately. check records the time of every accepted call and refuses
 * another call for the same action within 300 ms of it. A refused call leaves the stored time
 * unchanged, so calls every 200 ms pass at 0, 400 and 800. A null action counts as the empty name.
 */
using System;
using System.Collections.Generic;

namespace QUANONEX.Scanner.Biz.Socket
{
    /// <summary>
    /// 指令请求频率限制：同一 action 距上一次不足 interval_ms 时丢弃
    /// </summary>
    public class biz_limit
    {
        private const int interval_ms = 300;
        private static readonly Dictionary<string, DateTime> last_time = new Dictionary<string, DateTime>();

        public static bool check(string action)
        {
            string key = action ?? "";
            DateTime now = DateTime.UtcNow;
            lock (last_time)
            {
                DateTime last;
                if (last_time.TryGetValue(key, out last) && (now - last).TotalMilliseconds < interval_ms)
                {
                    return false;
                }
                last_time[key] = now;
                return true;
            }
        }
    }
}
