/*
 * Finds scanner driver windows through Win32 and either brings them forward or closes them.
 * active_3rd_form stores the main form in a static field and walks the top-level windows with
 * EnumWindows. Its PrintWindow callback handles the first window whose title names a supported
 * driver, then stops the walk. check and check_all look up driver pop-ups by exact title and close
 * them with WM_CLOSE. Only check leaves a Canon error dialog open, and only when its text mentions
 * a paper jam.
 */
using QUANONEX.Scanner.Common;

using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace QUANONEX.Scanner.Biz {
    public class biz_engine_side

    {
        /// <summary>
        /// Set by active_3rd_form right before EnumWindows runs and read by the PrintWindow
        /// callback; it stays null until that first call.
        /// </summary>
        private static Form main_window;

        public delegate Boolean CallBack(IntPtr hwnd, int lParam);

        //常量
        private const int WM_CLOSE = 0x10;//关闭窗口
        private const int WM_GETTEXT = 0x0D;//取文本内容
        private const int WM_GETTEXTLENGTH = 0x0E;//取文本长度
        private const int WM_ACTIVATE = 0x0006;
        private const int WM_ACTIVATEAPP = 0x001C;
        private const int WM_NCACTIVATE = 0x0086;
        private const int WA_INACTIVE = 0;
        private const int WM_MOUSEACTIVATE = 0x0021;
        private const int MA_NOACTIVATE = 3;
        private const int WA_ACTIVE = 1;

        private const int SW_HIDE = 0;
        private const int SW_NORMAL = 1;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_MAXIMIZE = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_SHOW = 5;
        private const int SW_MINIMIZE = 6;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern int EnumChildWindows(IntPtr hWndParent, CallBack lpfn, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern int GetWindowText(IntPtr hwnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, byte[] lParam);

        [DllImport("user32.dll", EntryPoint = "GetDlgItemTextA")]
        private static extern int GetDlgItemText(IntPtr hDlg, int nIDDlgItem, [Out] StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern int EnumWindows(deleWindowsProc hWnd, string lParam);

        private delegate bool deleWindowsProc(IntPtr hWnd, string lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SetActiveWindow(IntPtr handle);

        [DllImport("user32.dll")]
        public static extern int ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndlnsertAfter, int X, int Y, int cx, int cy, uint Flags);

        /// <summary>
        /// EnumWindows callback. Returning false stops the enumeration, so only the first matching
        /// window is handled. The title is read into 50 characters and upper-cased, so matching on
        /// KV-, CANON or KODAK ignores case. The lParam string is never read.
        /// </summary>
        private static bool PrintWindow(IntPtr hWnd, string lParam) {
            StringBuilder lpString = new StringBuilder(50);
            GetWindowText(hWnd, lpString, lpString.Capacity);
            string title = lpString.ToString().ToUpper();
            if (!string.IsNullOrEmpty(title) && (title.Contains("KV-") || title.Contains("CANON") || title.Contains("KODAK"))) {
                // Turning TopMost on and then off raises the main form to the top of the z-order
                // without leaving it permanently topmost.
                main_window.TopMost = true;
                main_window.TopMost = false;
                main_window.Activate();

                // Kodak windows are minimised and then shown normally before they are activated.
                if (title.Contains("KODAK")) {
                    ShowWindow(hWnd, biz_engine_side.SW_MINIMIZE);
                    ShowWindow(hWnd, biz_engine_side.SW_SHOWNORMAL);
                }
                // The driver window is told it has become active.
                SendMessage(hWnd, WM_ACTIVATE, WA_ACTIVE, 0);
                // Flags 0x0002 and 0x0001 are SWP_NOMOVE and SWP_NOSIZE, so only the z-order
                // changes: the driver window is placed directly behind the main form.
                SetWindowPos(hWnd, main_window.Handle, 0, 0, 0, 0, 0x0002 | 0x0001);
                return false;
            }
            return true;
        }


        public static void active_3rd_form(Form _main) {
            main_window = _main;
            // EnumWindows also returns zero when the callback stops it early, so its result is not
            // read.
            EnumWindows(new deleWindowsProc(PrintWindow), "KV-");
        }

        /// <summary>
        /// Runs the Canon check, which spares paper-jam messages, then closes the Panasonic info
        /// window.
        /// </summary>
        public static void check() {
            check_canon();
            check_panasonic();
        }

        /// <summary>
        /// Same as check, except that any Canon error dialog is closed whatever its text says.
        /// </summary>
        public static void check_all() {

            check_canon_all();
            check_panasonic();
        }

        private static void check_canon() {
            //扫描仪错误  SCANNER Excute jam clear document from Separation page or Combined page.Load document.
            IntPtr mainHandle = FindWindow(null, "扫描仪错误");

            // FindWindow needs the whole title to match exactly and returns only one window, so a
            // second dialog with the same title waits for the next call.
            if (mainHandle != IntPtr.Zero) {
                String message = check_canon_text(mainHandle);
                // When no visible Static control is found, the message is empty and does not
                // contain the jam text, so the dialog is closed.
                if (!message.Contains("卡纸")) {
                    SendMessage(mainHandle, WM_CLOSE, 0, 0);
                }
            }
        }
        /// <summary>
        /// Collects the text of the dialog's visible Static child controls. Each one overwrites
        /// result, so the method returns the text of the last visible Static control in enumeration
        /// order, or an empty string if there is none.
        /// </summary>
        private static String check_canon_text(IntPtr mainHandle) {
            String result = "";
            if (mainHandle != IntPtr.Zero) {
                EnumChildWindows(mainHandle, new CallBack(
                    (IntPtr h, int l) => {
                        StringBuilder sb = new StringBuilder(256);
                        GetClassName(h, sb, 255);
                        String text = sb.ToString();
                        if ("Static".Equals(text)) {
                            if (IsWindowVisible(h)) {//查看句柄是否可见
                                int len = SendMessage(h, WM_GETTEXTLENGTH, 0, 0);
                                byte[] bytes = new byte[len + 1];
                                // The buffer has one extra byte for the terminating null that
                                // WM_GETTEXT writes. Only len bytes are decoded, using the system
                                // ANSI code page, which matches the ANSI SendMessageA entry point.
                                SendMessage(h, WM_GETTEXT, len + 1, bytes);
                                result = System.Text.Encoding.Default.GetString(bytes, 0, len);
                            }
                        }
                        return true;
                    }), 0);
            }
            return result;
        }

        /// <summary>
        /// Closes the window titled Source信息 whenever it is open, whatever it contains.
        /// </summary>
        private static void check_panasonic() {
            IntPtr mainHandle = FindWindow(null, "Source信息");
            if (mainHandle != IntPtr.Zero) {
                SendMessage(mainHandle, WM_CLOSE, 0, 0);
            }
        }

        private static void check_canon_all() {
            //扫描仪错误  SCANNER Excute jam clear document from Separation page or Combined page.Load document.
            IntPtr errorHandle = FindWindow(null, "扫描仪错误");

            if (errorHandle != IntPtr.Zero) {
                SendMessage(errorHandle, WM_CLOSE, 0, 0);
            }
        }
    }
}
