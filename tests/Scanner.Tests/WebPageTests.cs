/*
 * Covers the WebSocket commands apart from starting a scan: the scanner list and change, heartbeat
 * statuses, loading pages, failed counts, re-upload, deleting a batch, bad or repeated commands,
 * and the last client leaving mid-scan. Batches whose sides are not uploaded come from
 * scan_refused, which scans with an empty token or a failing upload address. Statics such as
 * scan_state, scan_state_socket and the current scanner are set by hand and put back within the
 * test, because every test class shares the fixture's program.
 */
using Newtonsoft.Json.Linq;
using QUANONEX.Scanner.Biz;
using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Properties;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace QUANONEX.Scanner.Tests
{
    [Collection("program")]
    public class WebPageTests
    {
        private ProgramFixture program;

        public WebPageTests(ProgramFixture program)
        {
            this.program = program;
            program.empty_feeder();
            config_environment.on_error = null;
        }

        /// <summary>
        /// A scan whose upload is refused (no token, or an upload address that fails), so its sheets stay
        /// not uploaded.
        /// </summary>
        private string scan_refused(web_page page, int sides, string uploadUrl = ProgramFixture.upload_url, int paperSchema = 1)
        {
            string batch = ProgramFixture.new_batch();
            program.load_feeder(sides);
            // An empty token gets the upload refused. The heartbeat test shows "token missing" as
            // the message this leaves.
            Assert.Equal(200, (int)program.start_scan(page, batch, paperSchema, token: "", uploadUrl: uploadUrl)["code"]);
            page.wait("uploadFinish");
            // Waits for the flags after uploadFinish until every side row is -1. With paperSchema
            // 2 all 4 side rows of 2 sheets must be -1.
            ProgramFixture.wait_until(() => new biz_db().get_by_subjectCode_batchNumber("S1", batch).Count(x => x.fi_upload_flag == -1) == sides, "uploads not refused");
            return batch;
        }

        [Fact]
        public void scanner_list_marks_the_chosen_one()
        {
            using (web_page page = new web_page())
            {
                page.send(new { action = "getScannerList" });
                JArray list = (JArray)page.wait("getScannerList")["data"];
                // The names come from SCANNER_SOURCES in order, and isChoose marks index 0, the
                // one opened at start-up.
                Assert.Equal(new[] { "Canon DR-G1130", "Kodak i2600" }, list.Select(x => (string)x["deviceName"]));
                Assert.Equal(new[] { true, false }, list.Select(x => (bool)x["isChoose"]));
            }
        }

        [Fact]
        public void change_scanner_opens_the_named_one_and_refuses_an_unknown_name()
        {
            using (web_page page = new web_page())
            {
                // changeScan updates both scanner_manager's current source and
                // biz_getScannerList.chosen_index.
                page.send(new { action = "changeScan", param = new { deviceName = "Kodak i2600" } });
                Assert.Equal(200, (int)page.wait("changeScan")["code"]);
                Assert.Equal("Kodak i2600", scanner_manager.get_current().deviceName);
                Assert.Equal(1, biz_getScannerList.chosen_index);

                page.send(new { action = "changeScan", param = new { deviceName = "nope" } });
                JObject unknown = page.wait("changeScan");
                // An unknown name gives 509, and the message checked below.
                Assert.Equal(509, (int)unknown["code"]);
                Assert.Equal("未找到指定的扫描仪", (string)unknown["msg"]);

                // Switching back to index 0 leaves later tests with the first source current.
                page.send(new { action = "changeScan", param = new { deviceName = "Canon DR-G1130" } });
                Assert.Equal(200, (int)page.wait("changeScan")["code"]);
                Assert.Equal(0, scanner_manager.get_current().dsIndex);
            }
        }

        [Fact]
        public void heartbeat_reports_ready_no_scanner_and_scanning_with_the_kept_client_id()
        {
            // The flag is reset first, so a value left by another test does not turn the first
            // answer into 201.
            config_environment.scan_state_socket = false;
            using (web_page page = new web_page())
            {
                page.send(new { action = "checkHeartBeat" });
                JObject ready = page.wait("checkHeartBeat");
                Assert.Equal(200, (int)ready["data"]["status"]);
                Assert.Equal(new Settings().unique_client_id, (string)ready["data"]["uniqueClient"]);
                // init_unique_client_id keeps the id saved in Settings rather than making a new
                // one.
                biz_environment.init_unique_client_id();
                Assert.Equal((string)ready["data"]["uniqueClient"], config_environment.unique_client_id);

                // With no current source (-1) the status is 501. Index 0 is set back at once.
                scanner_manager.set_current(-1);
                page.send(new { action = "checkHeartBeat" });
                Assert.Equal(501, (int)page.wait("checkHeartBeat")["data"]["status"]);
                scanner_manager.set_current(0);

                // While scan_state_socket is set the status is 201.
                config_environment.scan_state_socket = true;
                page.send(new { action = "checkHeartBeat" });
                Assert.Equal(201, (int)page.wait("checkHeartBeat")["data"]["status"]);
                config_environment.scan_state_socket = false;
            }
        }

        [Fact]
        public void refused_upload_reads_once_as_509_and_its_pages_load_with_urls_that_serve_them()
        {
            using (web_page page = new web_page())
            {
                string batch = scan_refused(page, 2);
                page.send(new { action = "checkHeartBeat" });
                // After a refused upload the next heartbeat reports 509 with the refusal message.
                // The one after it does not, so the error is read only once.
                JObject error = page.wait("checkHeartBeat");
                Assert.Equal(509, (int)error["data"]["status"]);
                Assert.Equal("token missing", (string)error["msg"]);
                page.send(new { action = "checkHeartBeat" });
                Assert.NotEqual(509, (int)page.wait("checkHeartBeat")["data"]["status"]);

                // loadImage lists the batch's pages. Each fileUrl must serve the exact bytes of
                // its fileFullName.
                page.send(new { action = "loadImage", subjectCode = "S1", batchNumber = batch });
                JArray pages = (JArray)page.wait("loadImage")["data"];
                Assert.Equal(2, pages.Count);
                foreach (JToken item in pages)
                {
                    Assert.Equal(Path.GetFileName((string)item["fileFullName"]), (string)item["fileName"]);
                    Assert.Equal(File.ReadAllBytes((string)item["fileFullName"]), new WebClient().DownloadData((string)item["fileUrl"]));
                }
            }
        }

        [Fact]
        public void failed_counts_give_one_row_per_batch_asked_for_and_count_uploads_refused_with_an_http_error()
        {
            // an upload address whose web server answers every request with 502 and an HTML page
            using (HttpListener gateway = ProgramFixture.web_server(18091, 502, "<html><body><h1>502 Bad Gateway</h1></body></html>"))
            using (web_page page = new web_page())
            {
                string batch = scan_refused(page, 2, "http://127.0.0.1:18091/upload");
                // "none" has no rows but still gets a row with failedNumber 0. Rows come back in
                // the order asked.
                page.send(new { action = "getFailedImage", subjectCode = "S1", batchList = new[] { batch, "none" } });
                JArray rows = (JArray)page.wait("getFailedImage")["data"];
                Assert.Equal(new[] { batch, "none" }, rows.Select(x => (string)x["batchNumber"]));
                Assert.Equal(new[] { 2, 0 }, rows.Select(x => (int)x["failedNumber"]));
            }
        }

        [Fact]
        public void upload_again_sends_each_failed_sheet_once_and_is_refused_while_scanning()
        {
            string batch, duplex;
            // The scans run on a page that is closed first, so the re-upload page starts with none
            // of their notices.
            using (web_page scanning_page = new web_page())
            {
                batch = scan_refused(scanning_page, 2);
                duplex = scan_refused(scanning_page, 4, paperSchema: 2);
            }
            using (web_page page = new web_page())
            {
                // While scan_state is set, reUpload answers reUploadError with code 500.
                config_environment.scan_state = true;
                page.send(new { action = "reUpload", subjectCode = "S1", batchNumber = batch, uploadUrl = ProgramFixture.upload_url, token = "t", jsonParam = "{}" });
                Assert.Equal(500, (int)page.wait("reUploadError")["code"]);
                // the refusal leaves the running scan's flag
                Assert.True(config_environment.scan_state);
                config_environment.scan_state = false;

                page.send(new { action = "reUpload", subjectCode = "S1", batchNumber = batch, uploadUrl = ProgramFixture.upload_url, token = "t", jsonParam = "{}" });
                // One finish per sheet with uploadState 1, then reUploadFinish counting 2 sent and
                // 0 failed.
                Assert.Equal(1, (int)page.wait("finish")["uploadState"]);
                page.wait("reUploadFinish", x => (int)x["number"] == 2 && (int)x["failedNumber"] == 0);

                // The duplex batch's 4 sides are 2 sheets, so number is 2.
                page.send(new { action = "reUpload", subjectCode = "S1", batchNumber = duplex, uploadUrl = ProgramFixture.upload_url, token = "t", jsonParam = "{}" });
                page.wait("reUploadFinish", x => (string)x["batchNumber"] == duplex && (int)x["number"] == 2 && (int)x["failedNumber"] == 0);
                // each send gives one finish
                Assert.Equal(2, page.drain(1500).Count(x => (string)x["action"] == "finish" && (string)x["batchNumber"] == duplex));
            }
            // Re-upload must leave both sheets of batch counted as uploaded.
            Assert.Equal(2, new biz_db().get_upload_count_by_batchNumber(batch, "S1").qty_success);
            // After re-upload every duplex file exists under complete.
            Assert.All(new biz_db().get_by_subjectCode_batchNumber("S1", duplex), x => Assert.True(File.Exists(x.fi_full_name) && x.fi_full_name.Contains("complete"), x.fi_full_name));
        }

        [Fact]
        public void delete_batch_moves_files_and_removes_rows()
        {
            using (web_page page = new web_page())
            {
                // Three refused sides make three rows. The first file is moved to delete by hand
                // below.
                string batch = scan_refused(page, 3);
                var rows = new biz_db().get_by_subjectCode_batchNumber("S1", batch);
                // an earlier run moved the first page before it failed
                string moved = rows[0].fi_full_name.Replace("ready", "delete");
                Directory.CreateDirectory(Path.GetDirectoryName(moved));
                File.Move(rows[0].fi_full_name, moved);
                page.send(new { action = "deleteBatch", subjectCode = "S1", batchNumber = batch });
                JObject reply = page.wait("deleteBatch");
                // Only the 2 files still in ready are moved, while all 3 rows are deleted. Every
                // file ends up under delete either way.
                Assert.Equal(2, (int)reply["picture_moved_number"]);
                Assert.Equal(3, (int)reply["database_delete_number"]);
                Assert.Empty(new biz_db().get_by_subjectCode_batchNumber("S1", batch));
                Assert.All(rows, x => Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(x.fi_full_name).Replace("ready", "delete"), x.fi_name))));
            }
        }

        [Fact]
        public void bad_commands_get_error_and_a_repeat_too_soon_is_dropped()
        {
            using (web_page page = new web_page())
            {
                // An unknown action gets an error naming it. JSON with no action gets one quoting
                // the whole text.
                page.send(new { action = "foo" });
                Assert.Equal("无法解析 action：foo", (string)page.wait("error", null, 10)["msg"]);
                page.send("{\"x\":1}");
                Assert.Equal("无法解析：{\"x\":1}", (string)page.wait("error", null, 10)["msg"]);

                page.send(new { action = "getScannerList" });
                // The repeat goes out without the pause, inside the program's limit on repeating
                // one action, so only one reply comes.
                page.send(new { action = "getScannerList" }, false);
                Assert.Single(page.drain(1500), x => (string)x["action"] == "getScannerList");
            }
        }

        [Fact]
        public void last_client_leaving_during_a_scan_stops_it_with_the_rest_left_in_the_feeder()
        {
            program.load_feeder(30);
            // The page is closed without stopScan. As the only client leaving, it must clear
            // scan_state within 10 s.
            web_page page = new web_page();
            Assert.Equal(200, (int)program.start_scan(page, ProgramFixture.new_batch(), 1)["code"]);
            page.Dispose();
            ProgramFixture.wait_until(() => !config_environment.scan_state, "scan flag kept", 10);
            int left;
            // Waits until the feeder count holds still over 500 ms, then expects sides left unfed.
            do
            {
                left = Directory.GetFiles(program.feeder).Length;
                Thread.Sleep(500);
            } while (left != Directory.GetFiles(program.feeder).Length);
            Assert.NotEqual(0, left);
            // the notices of the ended scan go out a second after it (biz_scanFinishBatch)
            Thread.Sleep(2000);
        }
    }
}
