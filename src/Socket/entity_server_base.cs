/*
 * Base shape with a numeric code and a message, extended by entity_server_upload.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class entity_server_base
    {
        public int code { get; set; }
        public string msg { get; set; }
    }
}
