/*
 * Reply whose data holds url, statusCode, appVersion and content. Unlike the other replies, it
 * sets no action in a constructor.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_http_updateInfo : response_base
    {
        public subResponse_http_updateInfo data { get; set; }
    }

    public class subResponse_http_updateInfo
    {
        public string url { get; set; }
        public int statusCode { get; set; }
        public string appVersion { get; set; }
        public string content { get; set; }
    }
}
