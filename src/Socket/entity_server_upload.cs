/*
 * Adds a string array named data to the code and message of entity_server_base.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class entity_server_upload:entity_server_base
    {
        public string[] data { get; set; }
    }
}
