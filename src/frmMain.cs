/*
 * The main window. It builds the TWAIN engine with itself and the settings, joins the upload,
 * scan and socket notices to the web page, starts the upload queue, the image server and the
 * WebSocket server, then lists the scanners and opens the chosen one. Its own part: the data
 * folder, the two interface test scans, the folder's free space and the scan statistics.
 */
using QUANONEX.Scanner.Biz;
using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Biz.twain32.form;
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Properties;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace QUANONEX.Scanner
{
    /// <summary>
    /// Builds and wires everything in its constructor, and ends the whole process when it closes.
    /// </summary>
    public class frmMain : Form
    {
        private engine_twain32 engine;
        private Label lbl_dataDir = new Label { Location = new Point(12, 15), AutoSize = true };
        private Button btn_dataDir = new Button { Location = new Point(12, 40), Width = 160, Text = "设置数据存放位置" };
        private Button btn_test_1 = new Button { Location = new Point(12, 75), Width = 160, Text = "界面测试 单页" };
        private Button btn_test_2 = new Button { Location = new Point(180, 75), Width = 160, Text = "界面测试 双页" };
        private Label lbl_space = new Label { Location = new Point(12, 115), AutoSize = true };
        private Label lbl_history = new Label { Location = new Point(12, 140), AutoSize = true };
        private Label lbl_status = new Label { Location = new Point(12, 165), AutoSize = true };
        /// <summary>
        /// A Windows Forms timer, so on_timer runs on the UI thread once a second and can update
        /// the labels directly.
        /// </summary>
        private Timer timer = new Timer { Interval = 1000 };

        public frmMain()
        {
            Text = "扫描服务";
            ClientSize = new Size(460, 200);
            Controls.AddRange(new Control[] { lbl_dataDir, btn_dataDir, btn_test_1, btn_test_2, lbl_space, lbl_history, lbl_status });
            btn_dataDir.Click += (s, e) => choose_data_dir();
            // The two test buttons differ only in the ScanType they pass to test_scan.
            btn_test_1.Click += async (s, e) => await test_scan(ScanType.Test_Panel_1_Side);
            btn_test_2.Click += async (s, e) => await test_scan(ScanType.Test_Panel_2_Sides);
            timer.Tick += (s, e) => on_timer();
            // Environment.Exit ends the process even while the server, listener and upload threads
            // are still running.
            FormClosed += (s, e) => Environment.Exit(0);

            // change_scanner is handed to the engine, so a scanner change requested from outside
            // goes through the same path that records chosen_index.
            engine = new engine_twain32(this, Settings.Default, change_scanner);
            // These callbacks are assigned before the upload queue and the servers are started
            // below, so those start with their notices already wired.
            file_manager.on_http_notify2 = biz_socketServer.Send;
            http_manager.on_http_notify = on_http_notify;
            http_manager.on_http_notify2 = biz_socketServer.Send;
            http_manager.on_net_broken = on_net_broken;
            biz_startScan.on_http_notify2 = biz_socketServer.Send;
            biz_startScan.on_startScan = on_startScan;
            biz_reUpload.on_startScan = on_startScan;

            biz_environment.init_unique_client_id();
            http_manager.start_http_upload();
            self_http_manager.start();
            // The WebSocket address comes from App.config appSettings "socketUrl"; ConfigManager
            // gives null when the key is missing.
            biz_socketServer.Start(ConfigManager.GetConfig("socketUrl"));
            // load_scanner blocks on frmHandler.ready, so it runs on the pool instead of holding
            // up the constructor and the UI thread.
            Task.Run(() => load_scanner());

            show_info();
            timer.Start();
        }

        /// <summary>
        /// Lists the sources once the engine's thread runs, then opens the chosen one.
        /// </summary>
        private async Task load_scanner()
        {
            // Blocks this pool thread until frmHandler.ready is set.
            frmHandler.ready.WaitOne();
            engine.load_tw_scanner_list();
            scanner_manager.refresh_scanner_list();
            // If get_scanner finds no scanner for chosen_index, nothing is opened.
            Device_Scanner scanner = scanner_manager.get_scanner(biz_getScannerList.chosen_index);
            if (scanner != null)
            {
                await change_scanner(scanner);
            }
        }

        /// <summary>
        /// Opens the scanner the web page names and records it as the chosen one.
        /// </summary>
        private async Task<ResponseEntity> change_scanner(Device_Scanner scanner)
        {
            ResponseEntity result = await engine.set_current(scanner);
            // Only a Status of 1 records the scanner as chosen; a failed open leaves the previous
            // choice in place.
            if (result.Status == 1)
            {
                biz_getScannerList.chosen_index = scanner.dsIndex;
            }
            return result;
        }

        private void on_http_notify(upload_item result)
        {
            // The latest upload result is kept in config_environment.on_error.
            config_environment.on_error = result.result;
        }

        private void on_net_broken()
        {
            LogManager.WriteLog("网络连接中断");
        }

        private void on_startScan(string url)
        {
            config_environment.url_base = url;
        }

        private void choose_data_dir()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    set_data_dir(dialog.SelectedPath);
                }
            }
        }

        public void set_data_dir(string path)
        {
            // The path is stored through config_manager, and show_info reads it back at once so
            // the folder and free-space labels update.
            config_manager.Set("dataDir", path);
            show_info();
        }

        /// <summary>
        /// 界面测试：一面或两面，存到数据目录，网页端不会收到通知
        /// </summary>
        public async Task test_scan(ScanType type)
        {
            // scan_ab is on only for the two-sided test. use_source_ui is false, so the test scan
            // runs without the source's own window.
            config_environment.scan_type = type;
            config_environment.scan_ab = type == ScanType.Test_Panel_2_Sides;
            config_environment.use_source_ui = false;
            ResponseEntity result = await engine.Scan(scanner_manager.get_current());
            // A Status of 1 clears the status label; any other status shows the engine's message.
            lbl_status.Text = result.Status == 1 ? "" : result.Message;
        }

        private void on_timer()
        {
            // While a scan runs, each tick calls biz_engine_side.check. When the source's own
            // window is in use, it also calls active_3rd_form with this form.
            if (config_environment.scan_state)
            {
                biz_engine_side.check();
                if (config_environment.use_source_ui)
                {
                    biz_engine_side.active_3rd_form(this);
                }
            }
            // show_info runs on every tick, so free space and scan statistics stay current.
            show_info();
        }

        private void show_info()
        {
            string dir = config_manager.Get("dataDir");
            // A missing or empty folder shows 未设置, but that same value is still passed to biz_disk
            // for the free-space text.
            lbl_dataDir.Text = "数据存放位置：" + (string.IsNullOrEmpty(dir) ? "未设置" : dir);
            lbl_space.Text = "剩余空间：" + biz_disk.getDataDirLeftSpace(dir);
            scan_history h = biz_scanHistory.get_history();
            lbl_history.Text = string.Format("累计扫描 {0} 面，上次用时 {1}，速度 {2} 面/秒", h.total_sum, h.last_scan_elapse, h.last_speed);
        }
    }
}
