/*
 * Scans once through the source's own window, on a Twain32 of its own with its own thread and
 * hidden form (biz_thread), set up like the main one (file transfer and the scanner's settings); the
 * pages go through twain32_events and file_manager like any scan.
 */
using QUANONEX.Scanner.Biz.twain32.form;
using Saraff.Twain;
using System;
using System.Threading;
using System.Windows.Forms;

namespace QUANONEX.Scanner.Biz
{
    public class biz_pop
    {
        private biz_thread worker = new biz_thread();
        /// <summary>
        /// The engine twain32_events named before this one took its place; close gives it back.
        /// </summary>
        private Twain32 main_engine = twain32_events.engine;
        private ManualResetEvent done = new ManualResetEvent(false);
        private Exception error;

        /// <summary>
        /// Returns when the source is done; a cancel in its window, or any other error of the
        /// acquire, is thrown.
        /// </summary>
        public void scan(int dsIndex)
        {
            frmHandler.ready.Reset();
            worker.start();
            frmHandler.ready.WaitOne();
            worker.frm_handler.Invoke(new Action(() =>
            {
                worker.engine.AcquireError -= twain32_events._twain32_AcquireError;
                worker.engine.AcquireError += (s, e) =>
                {
                    error = e.Exception;
                    done.Set();
                };
                worker.engine.AcquireCompleted += (s, e) => done.Set();
                worker.engine.ShowUI = true;
                worker.engine.OpenDSM();
                worker.engine.SourceIndex = dsIndex;
                worker.engine.OpenDataSource();
                biz_property_scanner_to_engine.Set(worker.engine, scanner_manager.get_scanner(dsIndex));
                worker.engine.Acquire();
            }));
            done.WaitOne();
            if (error != null)
            {
                throw error;
            }
        }

        public void close()
        {
            worker.frm_handler.Invoke(new Action(() =>
            {
                worker.engine.CloseDataSource();
                worker.engine.CloseDSM();
                Application.ExitThread();
            }));
            twain32_events.Init(main_engine);
        }
    }
}
