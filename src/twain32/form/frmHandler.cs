using System;
using System.Threading;
using System.Windows.Forms;

namespace QUANONEX.Scanner.Biz.twain32.form
{
    /// <summary>
    /// Hidden form of the engine's thread: its handle is made at once, so Invoke works before the
    /// message loop runs, and it is never shown.
    /// </summary>
    public class frmHandler : Form
    {
        /// <summary>
        /// Set when the message loop of the newest frmHandler's thread runs, that is once its
        /// engine is made and its events are joined.
        /// </summary>
        public static ManualResetEvent ready = new ManualResetEvent(false);

        public frmHandler()
        {
            ShowInTaskbar = false;
            CreateHandle();
            BeginInvoke(new Action(() => ready.Set()));
        }

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(false);
        }
    }
}
