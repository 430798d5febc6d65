/*
 * Sends files and form fields to a server in one multipart/form-data POST. HttpUploadFile2 builds
 * the whole body in memory first: each form value, then each file read in full. Every part is
 * opened by the boundary line, and the body is closed by the boundary followed by "--". Because of
 * this, the length is known before the request stream opens. write copies a byte array into a
 * stream, and read turns the reply into a UTF-8 string.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace QUANONEX.Scanner.Common
{
    public class http_helper
    {
        /// <summary>
        /// 一次 multipart/form-data POST 上传所有文件（字段 fileField）和表单字段，token 放在请求头。
        /// 返回服务器回复；HTTP 错误状态与网络失败抛出 WebException（超时的消息含 timeout）。
        /// </summary>
        public static string HttpUploadFile2(string url, List<string> files, string fileField, string contentType, string token, NameValueCollection form)
        {
            // The boundary is the current ticks in hex, so it differs between calls; for example,
            // 255 ticks would give "----------ff".
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            // Every part starts with CRLF, "--", the boundary and CRLF. That leading CRLF also
            // ends the previous part's data, so part contents need no trailing newline of their
            // own.
            byte[] line = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType + "; boundary=" + boundary;
            request.Headers.Add("token", token ?? "");

            using (MemoryStream body = new MemoryStream())
            {
                if (form != null)
                {
                    foreach (string key in form.AllKeys)
                    {
                        // GetValues gives null for a key with no values, and the empty array then
                        // skips that key. A key with several values yields one part per value.
                        foreach (string value in form.GetValues(key) ?? new string[0])
                        {
                            write(body, line);
                            write(body, Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"" + key + "\"\r\n\r\n" + value));
                        }
                    }
                }
                foreach (string file in files)
                {
                    write(body, line);
                    write(body, Encoding.UTF8.GetBytes("Content-Disposition: form-data; name=\"" + fileField + "\"; filename=\""
                        + Path.GetFileName(file) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n"));
                    // The whole file is held in memory. A missing file throws here, before any
                    // request is sent.
                    write(body, File.ReadAllBytes(file));
                }
                write(body, Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n"));

                try
                {
                    // ContentLength has to be set before GetRequestStream is called.
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        body.WriteTo(stream);
                    }
                    using (WebResponse response = request.GetResponse())
                    {
                        return read(response);
                    }
                }
                catch (WebException ex)
                {
                    // The error response is closed so its connection is released; callers never
                    // see its body.
                    ex.Response?.Close();
                    if (ex.Status == WebExceptionStatus.Timeout)
                    {
                        // A timeout is rethrown with "timeout: " in front of the message so
                        // callers can tell it apart; the original exception is kept as the inner
                        // one.
                        throw new WebException("timeout: " + ex.Message, ex, ex.Status, null);
                    }
                    throw;
                }
            }
        }

        private static void write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        private static string read(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
