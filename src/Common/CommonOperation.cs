using System;

namespace QUANONEX.Scanner.Common
{
    public class CommonOperation
    {
        private static long last_stamp = 0;
        private static readonly object lockObj = new object();

        /// <summary>
        /// Milliseconds since 1970; a second call within the same millisecond gets the next
        /// number, so two pages never share a value.
        /// </summary>
        public static long GetTimeStamp()
        {
            lock (lockObj)
            {
                long stamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
                last_stamp = stamp > last_stamp ? stamp : last_stamp + 1;
                return last_stamp;
            }
        }
    }
}
