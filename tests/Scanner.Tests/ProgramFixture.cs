/*
 * The program as the README's start command joins it, in the test process: the main window on a
 * thread of its own, the stand-in scanners, a feeder and data folder of the test's own, an
 * explorer.exe that records the folder it is shown, and the upload-server stand-in. web_page plays
 * the exam system's web page over the WebSocket.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QUANONEX.Scanner.Biz;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WebSocketSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QUANONEX.Scanner.Tests
{
    public class ProgramFixture : IDisposable
    {
        public const string upload_url = "http://127.0.0.1:18090/upload";
        public string data_dir, feeder, upload_dir, explorer_log;
        public frmMain main;
        private Process upload_server;

        public ProgramFixture()
        {
            // Walks up from the folder the tests run from until it finds one holding "stubs".
            // TrimEnd('/') makes GetDirectoryName drop the last folder name instead of only a
            // trailing slash. The loop has no other exit.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            // Every run gets a new GUID-named folder under the temp path, so the data, feeder,
            // uploads and explorer log all start empty.
            string tmp = Path.Combine(Path.GetTempPath(), "scanner-tests-" + Guid.NewGuid().ToString("N"));
            data_dir = Path.Combine(tmp, "data");
            feeder = Path.Combine(tmp, "feeder");
            upload_dir = Path.Combine(tmp, "uploads");
            explorer_log = Path.Combine(tmp, "explorer.log");
            string bin = Path.Combine(tmp, "bin");
            foreach (string dir in new[] { data_dir, feeder, upload_dir, bin })
            {
                Directory.CreateDirectory(dir);
            }
            // The script appends its first argument as one line to explorer_log. Each folder the
            // program asks explorer.exe to show therefore becomes one line that a test can read.
            File.WriteAllText(Path.Combine(bin, "explorer.exe"), "#!/bin/sh\necho \"$1\" >> '" + explorer_log + "'\n");
            // The file needs the executable bit before a PATH lookup can run it.
            Process.Start("chmod", "+x " + Path.Combine(bin, "explorer.exe")).WaitForExit();
            // With bin first on PATH, this explorer.exe is found before any other for this process
            // and the processes it starts.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            // The scanner-list tests expect exactly these two names in this order, with index 0,
            // the first, chosen at start-up.
            Environment.SetEnvironmentVariable("SCANNER_SOURCES", "Canon DR-G1130;Kodak i2600");
            Environment.SetEnvironmentVariable("SCANNER_FEEDER", feeder);

            // python3 runs directly, without the shell. Its arguments are the script, the port and
            // the folder uploads are written to. The port must match upload_url and the port_open
            // check below.
            upload_server = Process.Start(new ProcessStartInfo("python3",
                Path.Combine(root, "stubs", "upload-server", "upload_server.py") + " 18090 " + upload_dir) { UseShellExecute = false });

            // Shown is set from the UI thread. The constructor blocks on it so that main is
            // assigned and the window is up before anything uses it.
            ManualResetEvent shown = new ManualResetEvent(false);
            // WinForms needs an STA thread with its own message loop. IsBackground lets the test
            // process end without closing the form.
            Thread ui = new Thread(() =>
            {
                main = new frmMain();
                main.Shown += (s, e) => shown.Set();
                Application.Run(main);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(shown.WaitOne(30000), "main window not shown");
            // A non-null current scanner is taken as the sign that the chosen source was opened at
            // start-up.
            wait_until(() => scanner_manager.get_current() != null, "no scanner opened");
            // Invoke runs set_data_dir on the window's own thread. Every later page path is built
            // under data_dir.
            main.Invoke(new Action(() => main.set_data_dir(data_dir)));
            // The server was started earlier. It is only checked here, after the window's start-up
            // has given it time.
            wait_until(() => port_open(18090), "upload server not listening");
        }

        /// <summary>
        /// Polls every 50 ms. Once the condition is still false and seconds have passed, the
        /// current test fails with message. A condition that is true at once returns without
        /// sleeping.
        /// </summary>
        public static void wait_until(Func<bool> condition, string message, int seconds = 30)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(sw.Elapsed.TotalSeconds < seconds, message);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The connect succeeds only while something listens on the port. using closes the
        /// connection straight away.
        /// </summary>
        private static bool port_open(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Puts sheets' sides in the feeder, one image file a side, named so they keep their order.
        /// </summary>
        public void load_feeder(int sides, string prefix = "p")
        {
            // Names are prefix plus a three-digit index (p000, p001, …), so name order matches
            // feeding order for up to 1000 sides.
            for (int i = 0; i < sides; i++)
            {
                using (Bitmap bmp = new Bitmap(120, 160))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    // The black bar moves down one pixel per side and wraps every 100. Side 3 has
                    // its bar at y=13, so neighbouring pages differ.
                    g.FillRectangle(Brushes.Black, 10, 10 + i % 100, 50, 20);
                    bmp.Save(Path.Combine(feeder, prefix + i.ToString("000") + ".png"), System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// startScan of a batch of subject S1, to the upload-server stand-in unless told otherwise; its reply.
        /// </summary>
        public JObject start_scan(web_page page, string batch, int paperSchema, string token = "t", int useDriveUI = 0, string uploadUrl = upload_url, string examId = "0")
        {
            // Anonymous-type property names become the JSON keys as written. The first startScan
            // reply is returned; any other message is kept in page.received for later waits.
            page.send(new { action = "startScan", batchNumber = batch, subjectCode = "S1", uploadUrl, token, paperSchema, useDriveUI, examId });
            return page.wait("startScan");
        }

        /// <summary>
        /// A web server of the test's own: it answers every request with the status and body given,
        /// after the delay given.
        /// </summary>
        public static HttpListener web_server(int port, int status, string body, int delay_ms = 0)
        {
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // Requests are served one at a time. With delay_ms = 1500, two uploads take about 3 s,
            // the second waiting behind the first.
            Task.Run(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context = server.GetContext();
                    // The request body is read to its end before the reply is written.
                    context.Request.InputStream.CopyTo(Stream.Null);
                    Thread.Sleep(delay_ms);
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    // A body beginning with "<" is sent as HTML and anything else as JSON. This is
                    // how a test serves an HTML error page.
                    context.Response.ContentType = body.StartsWith("<") ? "text/html" : "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            return server;
        }

        public static string new_batch()
        {
            // "B" plus 8 hex digits of a new GUID. Each test's batch is its own in the shared
            // database and folders.
            return "B" + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Test constructors call this so that sides left by an earlier test, for example after a
        /// stopped scan, are not fed into the next one.
        /// </summary>
        public void empty_feeder()
        {
            foreach (string file in Directory.GetFiles(feeder))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Only the upload server is stopped; the background UI thread ends with the process.
        /// Errors from Kill are ignored, such as those raised when the process has already exited.
        /// </summary>
        public void Dispose()
        {
            try
            {
                upload_server.Kill();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Every class marked [Collection("program")] shares one ProgramFixture: one window, scanner
    /// and upload server for the whole run.
    /// </summary>
    [CollectionDefinition("program")]
    public class program_collection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// The web page's end of the WebSocket: commands go as JSON in binary frames.
    /// </summary>
    public class web_page : IDisposable
    {
        private WebSocket ws;
        /// <summary>
        /// OnMessage only adds to inbox. wait and drain take from it on the test thread.
        /// </summary>
        private BlockingCollection<JObject> inbox = new BlockingCollection<JObject>();
        /// <summary>
        /// Messages taken from inbox that no wait has matched yet. wait searches here first, so a
        /// reply that came while another was awaited is not lost.
        /// </summary>
        public List<JObject> received = new List<JObject>();

        public web_page()
        {
            // socketUrl comes from the test project's app config and is the address the program
            // listens on.
            ws = new WebSocket(ConfigurationManager.AppSettings["socketUrl"]);
            ws.OnMessage += (s, e) => inbox.Add(JObject.Parse(e.Data));
            ws.Connect();
        }

        /// <summary>
        /// Waits out the program's limit on repeating one action before sending.
        /// </summary>
        public void send(object cmd, bool pause = true)
        {
            // Passing pause = false sends at once. Tests use it to repeat a command too soon or to
            // get stopScan in while a feed runs.
            if (pause)
            {
                Thread.Sleep(350);
            }
            // A string is sent as it stands, anything else as serialized JSON. Either way it goes
            // as UTF-8 bytes, so as a binary frame.
            ws.Send(Encoding.UTF8.GetBytes(cmd as string ?? JsonConvert.SerializeObject(cmd)));
        }

        public JObject wait(string action, Func<JObject, bool> condition = null, int seconds = 30)
        {
            JObject found = received.FirstOrDefault(x => (string)x["action"] == action && (condition == null || condition(x)));
            Stopwatch sw = Stopwatch.StartNew();
            while (found == null)
            {
                // The time left shrinks with every message taken. The whole wait stays within
                // seconds even when unrelated messages keep arriving.
                int left = seconds * 1000 - (int)sw.ElapsedMilliseconds;
                JObject msg = null;
                // On a timeout the message lists the actions seen but not matched, which shows
                // what came back instead.
                Assert.True(left > 0 && inbox.TryTake(out msg, left), "no " + action + " came back; got: " + string.Join(" ", received.Select(x => x["action"])));
                // Each message is kept, matched or not. The match is removed at the end, so one
                // reply satisfies only one wait.
                received.Add(msg);
                if ((string)msg["action"] == action && (condition == null || condition(msg)))
                {
                    found = msg;
                }
            }
            received.Remove(found);
            return found;
        }

        /// <summary>
        /// Everything that comes back within the time given.
        /// </summary>
        public List<JObject> drain(int milliseconds)
        {
            JObject msg;
            // Stops only after no message arrives within milliseconds of the previous one, so it
            // can run longer than that. It returns received, which also holds unmatched messages
            // from earlier waits.
            while (inbox.TryTake(out msg, milliseconds))
            {
                received.Add(msg);
            }
            return received;
        }

        public void Dispose()
        {
            // Closing the socket ends this client's connection. The last-client test relies on
            // this to make the program stop a running scan.
            ws.Close();
        }
    }
}
