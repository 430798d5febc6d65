/*
 * Runs whole scans over the WebSocket as the exam page would. Each test fills the feeder, sends
 * startScan or scanTemplate, waits for the program's notices in the order they come, and then
 * checks rows in biz_db, files in the batch folders and what is left in the feeder. The stopScan
 * tests show stopStatus 2 first and then 1 from the ended transfer. A jam gives 3, and Cancel in
 * the source's window gives 4. The driver-UI tests also expect 5 and then 6 after the acquire
 * ends.
 */
using Newtonsoft.Json.Linq;
using QUANONEX.Scanner.Biz;
using QUANONEX.Scanner.Database;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace QUANONEX.Scanner.Tests
{
    [Collection("program")]
    public class ScanTests
    {
        private ProgramFixture program;

        public ScanTests(ProgramFixture program)
        {
            this.program = program;
            program.empty_feeder();
            // on_error is a static shared by every test, so it is cleared here and each test
            // starts with none set.
            config_environment.on_error = null;
        }

        /// <summary>
        /// The same layout file_manager uses: data_dir/today/S1/batch/folder.
        /// </summary>
        private string batch_folder(string batch, string folder)
        {
            return Path.Combine(program.data_dir, DateTime.Now.ToString("yyyyMMdd"), "S1", batch, folder);
        }

        [Fact]
        public void formal_duplex_scan_saves_records_and_uploads_each_sheet_with_its_two_sides()
        {
            // Four sides at paperSchema 2 are two sheets. scanNumber and uploadFinish count 2,
            // while the database holds 4 rows.
            program.load_feeder(4);
            string batch = ProgramFixture.new_batch();
            using (web_page page = new web_page())
            {
                Assert.Equal(200, (int)program.start_scan(page, batch, 2)["code"]);
                page.wait("uploading");
                Assert.Equal(2, (int)page.wait("scanNumber", x => (int)x["number"] == 2)["number"]);
                Assert.Equal(1, (int)page.wait("scanFinishBatch")["param"]["stopStatus"]);
                JObject finish = page.wait("uploadFinish");
                Assert.Equal(2, (int)finish["scanNumber"]);
                // Uploads are counted by sheet, so 2 for the 4 sides.
                ProgramFixture.wait_until(() => new biz_db().get_upload_count_by_batchNumber(batch, "S1").qty_success == 2, "sheets not uploaded");
                page.wait("uploadNumber", x => (int)x["number"] == 2);
            }
            var rows = new biz_db().get_by_subjectCode_batchNumber("S1", batch);
            Assert.Equal(4, rows.Count);
            Assert.All(rows, x => Assert.Equal(1, x.fi_upload_flag));
            // Each row's server URL ends in "_" plus that row's own fi_zipId and ".jpeg".
            Assert.All(rows, x => Assert.EndsWith("_" + x.fi_zipId + ".jpeg", x.fi_server_url));
            Assert.All(rows.GroupBy(x => x.fi_SN), sheet => Assert.Equal(new int?[] { 1, 2 }, sheet.Select(x => x.fi_side).OrderBy(x => x)));
            Assert.Equal(4, Directory.GetFiles(batch_folder(batch, "complete"), "*.jpeg").Length);
            // After upload every file is under complete rather than ready. An empty feeder shows
            // every side was taken.
            Assert.All(rows, x => Assert.Equal(batch_folder(batch, "complete"), Path.GetDirectoryName(x.fi_full_name)));
            Assert.Empty(Directory.GetFiles(program.feeder));
        }

        [Fact]
        public void upload_finish_counts_the_sheets_still_being_sent_when_the_scan_ends()
        {
            program.load_feeder(2);
            // The server holds each request for 1500 ms, so both sides are still being sent when
            // the scan ends. uploadFinish must still report 2 sent and 0 failed.
            using (HttpListener slow = ProgramFixture.web_server(18092, 200, "{\"code\":200,\"msg\":\"ok\",\"data\":[]}", 1500))
            using (web_page page = new web_page())
            {
                Assert.Equal(200, (int)program.start_scan(page, ProgramFixture.new_batch(), 1, uploadUrl: "http://127.0.0.1:18092/upload")["code"]);
                JObject finish = page.wait("uploadFinish");
                Assert.Equal(2, (int)finish["uploadNumber"]);
                Assert.Equal(0, (int)finish["failedNumber"]);
            }
        }

        [Fact]
        public void start_scan_refuses_without_data_folder_paper_or_while_scanning()
        {
            using (web_page page = new web_page())
            {
                program.load_feeder(1);
                // dataDir is put back before asserting, and scan_state likewise below, so a failed
                // assertion does not leave the shared setting changed for later tests.
                config_manager.Set("dataDir", "");
                JObject no_dir = program.start_scan(page, ProgramFixture.new_batch(), 1);
                config_manager.Set("dataDir", program.data_dir);
                Assert.Equal(520, (int)no_dir["code"]);
                Assert.Equal("请先设置数据存放位置", (string)no_dir["msg"]);

                // Setting scan_state by hand makes startScan answer 509, as if a scan were
                // running.
                config_environment.scan_state = true;
                JObject busy = program.start_scan(page, ProgramFixture.new_batch(), 1);
                config_environment.scan_state = false;
                Assert.Equal(509, (int)busy["code"]);

                program.empty_feeder();
                // With no paper in the feeder, startScan answers 502.
                Assert.Equal(502, (int)program.start_scan(page, ProgramFixture.new_batch(), 1)["code"]);
            }
        }

        /// <summary>
        /// Searches every open form, the source's own window included, for a control of that name,
        /// polling until one is found. OpenForms is copied first so forms opening or closing
        /// meanwhile don't break the loop.
        /// </summary>
        private static Button source_window_button(string name)
        {
            Button button = null;
            ProgramFixture.wait_until(() =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    button = (Button)form.Controls.Find(name, true).FirstOrDefault() ?? button;
                }
                return button != null;
            }, "the source's window did not show");
            return button;
        }

        [Fact]
        public void scan_with_driver_ui_scans_on_scan_and_ends_on_cancel_with_the_scanner_open_again()
        {
            program.load_feeder(2);
            using (web_page page = new web_page())
            {
                string batch = ProgramFixture.new_batch();
                // With useDriveUI 1 nothing is fed until Scan is clicked in the source's window.
                // The click goes through Invoke so it runs on the button's own thread.
                Assert.Equal(200, (int)program.start_scan(page, batch, 1, useDriveUI: 1)["code"]);
                Button scan = source_window_button("Scan");
                scan.Invoke(new Action(() => scan.PerformClick()));
                Assert.Equal(1, (int)page.wait("scanFinishBatch")["param"]["stopStatus"]);
                Assert.Equal(5, (int)page.wait("scanFinishBatch")["param"]["stopStatus"]);
                Assert.Equal(6, (int)page.wait("scanFinishBatch")["param"]["stopStatus"]);
                Assert.Equal(2, new biz_db().get_count_by_batchNumber(batch, "S1"));

                // Second round: Cancel gives 4, 5, 6 and leaves the one side in the feeder.
                // scan_state must then clear, and the heartbeat answering 200 shows a scanner is
                // current again.
                program.load_feeder(1);
                Assert.Equal(200, (int)program.start_scan(page, ProgramFixture.new_batch(), 1, useDriveUI: 1)["code"]);
                Button cancel = source_window_button("Cancel");
                cancel.Invoke(new Action(() => cancel.PerformClick()));
                Assert.Equal(4, (int)page.wait("scanFinishBatch")["param"]["stopStatus"]);
                Assert.Equal(5, (int)page.wait("scanFinishBatch")["param"]["stopStatus"]);
                Assert.Equal(6, (int)page.wait("scanFinishBatch")["param"]["stopStatus"]);
                Assert.Single(Directory.GetFiles(program.feeder));
                ProgramFixture.wait_until(() => !config_environment.scan_state, "scan not ended");
                page.send(new { action = "checkHeartBeat" });
                Assert.Equal(200, (int)page.wait("checkHeartBeat")["data"]["status"]);
            }
        }

        [Fact]
        public void stop_scan_answers_with_the_exam_and_leaves_the_rest_in_the_feeder()
        {
            // 100 sides keep the feed running when stopScan arrives. stopScan is sent without the
            // pause so it lands while sides are still being fed.
            program.load_feeder(100);
            using (web_page page = new web_page())
            {
                Assert.Equal(200, (int)program.start_scan(page, ProgramFixture.new_batch(), 1, examId: "E7")["code"]);
                page.send(new { action = "stopScan" }, false);
                JObject stop = page.wait("stopScan");
                // The stopScan reply carries the examId given at startScan.
                Assert.Equal("E7", (string)stop["param"]["examId"]);
                Assert.Equal(2, (int)page.wait("scanFinishBatch")["param"]["stopStatus"]);
                Assert.Equal("扫描被中止", (string)page.wait("scanFinish")["msg"]);
                // the cancelled transfer ends the acquire
                page.wait("scanFinishBatch", x => (int)x["param"]["stopStatus"] == 1);
                page.wait("uploadFinish");
            }
            // Sides not fed stay in the feeder.
            Assert.NotEmpty(Directory.GetFiles(program.feeder));
        }

        [Fact]
        public void stop_scan_in_the_driver_ui_ends_it_and_frees_the_scanner()
        {
            // With 30 sides and Scan clicked, stopScan arrives mid-feed. The scan still ends
            // through 2, 5 and 6, and the heartbeat is 200 again.
            program.load_feeder(30);
            using (web_page page = new web_page())
            {
                Assert.Equal(200, (int)program.start_scan(page, ProgramFixture.new_batch(), 1, useDriveUI: 1)["code"]);
                Button scan = source_window_button("Scan");
                scan.Invoke(new Action(() => scan.PerformClick()));
                page.send(new { action = "stopScan" }, false);
                page.wait("stopScan");
                Assert.Equal(2, (int)page.wait("scanFinishBatch")["param"]["stopStatus"]);
                page.wait("scanFinishBatch", x => (int)x["param"]["stopStatus"] == 5);
                page.wait("scanFinishBatch", x => (int)x["param"]["stopStatus"] == 6);
                page.send(new { action = "checkHeartBeat" });
                Assert.Equal(200, (int)page.wait("checkHeartBeat")["data"]["status"]);
            }
            Assert.NotEmpty(Directory.GetFiles(program.feeder));
        }

        [Fact]
        public void jammed_page_ends_scan_with_error()
        {
            // a000.png sorts before b.png, so one good side is fed before the file that is not an
            // image.
            program.load_feeder(1, "a");
            File.WriteAllText(Path.Combine(program.feeder, "b.png"), "no image");
            string batch = ProgramFixture.new_batch();
            using (web_page page = new web_page())
            {
                Assert.Equal(200, (int)program.start_scan(page, batch, 1)["code"]);
                // The unreadable side ends the scan with scanFinish code 509 and stopStatus 3.
                Assert.Equal(509, (int)page.wait("scanFinish")["code"]);
                Assert.Equal(3, (int)page.wait("scanFinishBatch")["param"]["stopStatus"]);
            }
            // the side before the jam is kept
            ProgramFixture.wait_until(() => new biz_db().get_count_by_batchNumber(batch, "S1") == 1, "the side before the jam not recorded");
        }

        [Fact]
        public void template_scan_serves_the_image_and_records_nothing()
        {
            program.load_feeder(1);
            string batch = ProgramFixture.new_batch();
            using (web_page page = new web_page())
            {
                // scanTemplate replies first with startScanTemplate and then with scanTemplate,
                // holding the image's path, name and URL. Downloading the URL must give the file's
                // own bytes.
                page.send(new { action = "scanTemplate", subjectCode = "S1", batchNumber = batch, paperSchema = 1, dpi = 150, useDriveUI = 0 });
                Assert.Equal(200, (int)page.wait("startScanTemplate")["code"]);
                JObject template = page.wait("scanTemplate");
                Assert.Equal(Path.GetFileName((string)template["full_name"]), (string)template["name"]);
                Assert.Equal(File.ReadAllBytes((string)template["full_name"]), new WebClient().DownloadData((string)template["url"]));
            }
            // A template scan writes no row for its batch.
            Assert.Empty(new biz_db().get_by_subjectCode_batchNumber("S1", batch));
        }
    }
}
