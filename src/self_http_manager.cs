/*
 * The program's own small HTTP server on 127.0.0.1 (port: App.config appSettings "imagePort"),
 * which lets the web page show the scanned images. The url path is the file's path relative to the
 * data folder, each part URL-encoded; only files under the data folder are served.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using QUANONEX.Scanner.Common;

namespace QUANONEX.Scanner.Biz
{
    /// <summary>
    /// get_url builds the links the web page loads, start runs the listener on a background thread,
    /// and serve answers each request on the pool.
    /// </summary>
    public class self_http_manager
    {
        private static HttpListener listener;

        /// <summary>
        /// Reads App.config on every access; a missing or non-numeric value gives 8182.
        /// </summary>
        private static int port
        {
            get
            {
                int p;
                return int.TryParse(ConfigurationManager.AppSettings["imagePort"], out p) ? p : 8182;
            }
        }

        /// <summary>
        /// 数据目录下文件的访问地址；不在数据目录下时返回空串
        /// </summary>
        public static string get_url(string fullName)
        {
            // Trailing slashes are trimmed so that the separator check below falls on the
            // character right after the folder name.
            string dir = (config_manager.Get("dataDir") ?? "").TrimEnd('/', '\\');
            // The name must start with the folder (ignoring case), continue with a separator, and
            // have at least one more character. With folder D:\data, D:\data\a.jpg passes, while
            // D:\data2\a.jpg and D:\data\ give an empty string.
            if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(fullName) || fullName.Length <= dir.Length + 1
                || !fullName.StartsWith(dir, StringComparison.OrdinalIgnoreCase) || (fullName[dir.Length] != '/' && fullName[dir.Length] != '\\'))
            {
                return string.Empty;
            }
            string rel = fullName.Substring(dir.Length + 1).Replace('\\', '/');
            // Each part is escaped on its own so '/' stays a separator; for example, exam
            // 1\a#1.jpg under the folder becomes the path exam%201/a%231.jpg after the port.
            return "http://127.0.0.1:" + port + "/" + string.Join("/", rel.Split('/').Select(Uri.EscapeDataString));
        }

        /// <summary>
        /// 启动图片服务；端口被占用等错误只记录日志
        /// </summary>
        public static void start()
        {
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(ex);
                // Without a running listener, the accept thread is never started.
                return;
            }
            Thread thread = new Thread(() =>
            {
                // GetContext blocks until a request arrives, and the loop ends once the listener
                // stops listening.
                while (listener.IsListening)
                {
                    try
                    {
                        HttpListenerContext context = listener.GetContext();
                        // Each request is served on the pool so that reading a large file does not
                        // delay accepting the next request.
                        Task.Run(() => serve(context));
                    }
                    catch (Exception ex)
                    {
                        LogManager.WriteLog(ex);
                    }
                }
            });
            // A background thread does not keep the process alive.
            thread.IsBackground = true;
            thread.Start();
        }

        private static void serve(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                // The data folder is read on every request, so a folder set through set_data_dir
                // applies at once.
                string data_dir = config_manager.Get("dataDir");
                // RawUrl: Mono's Request.Url is already unescaped and cut at an escaped '#'.
                string rel = Uri.UnescapeDataString(context.Request.RawUrl.Split('?')[0].TrimStart('/'));
                string dir = string.IsNullOrEmpty(data_dir) ? "" : Path.GetFullPath(data_dir).TrimEnd(Path.DirectorySeparatorChar);
                // GetFullPath resolves ".." parts, so a path such as ../x.jpg lands outside the
                // folder and fails the check below.
                string file = dir.Length == 0 ? "" : Path.GetFullPath(Path.Combine(dir, rel));
                // An unset folder, an empty path, a path outside the folder or a missing file all
                // give 404 with no body.
                if (dir.Length == 0 || rel.Length == 0 || !file.StartsWith(dir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) || !File.Exists(file))
                {
                    response.StatusCode = 404;
                }
                else
                {
                    // The whole file is read first so that ContentLength64 matches exactly what is
                    // written.
                    byte[] data = File.ReadAllBytes(file);
                    response.ContentType = content_type(Path.GetExtension(file));
                    response.ContentLength64 = data.Length;
                    response.OutputStream.Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(ex);
                // A failure while serving gives 500; finally closes the response in every case.
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        /// <summary>
        /// Only ".tif", in any letter case, maps to image/tiff; every other extension is reported
        /// as image/jpeg.
        /// </summary>
        private static string content_type(string ext)
        {
            // 扫描页存为 jpeg，tiff 压缩时为 tif
            return ext.ToLowerInvariant() == ".tif" ? "image/tiff" : "image/jpeg";
        }
    }
}
