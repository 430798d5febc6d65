/*
 * Runs each action on the thread pool without waiting for it. An exception from the action is
 * written to the log instead of faulting the task, and the caller gets no result or signal when
 * the action ends.
 */
using System;
using System.Threading.Tasks;

namespace QUANONEX.Scanner.Common
{
    /// <summary>
    /// 把任务交给线程池执行
    /// </summary>
    public static class ThreadPool_manager
    {
        public static void EnqueueTask(Action task)
        {
            Task.Run(() =>
            {
                try
                {
                    task();
                }
                catch (Exception ex)
                {
                    LogManager.WriteLog(ex);
                }
            });
        }
    }
}
