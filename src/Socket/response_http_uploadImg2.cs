/*
 * Reply sent under action "serverResponse", holding two string fields, data and data_string.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class response_http_uploadImg2:response_base
    {
        public response_http_uploadImg2()
        {
            action = "serverResponse";
        }
        public string data { get; set; }
        public string data_string { get; set; }
    }
}
