/*
 * Shape of the "connectMessage" command, whose param holds the application version string.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class cmd_connectMessage : cmd_base
    {
        public subcmd_connectMessage param { get; set; }
    }

    public class subcmd_connectMessage
    {
        public string appVersion { get; set; }
    }
}
