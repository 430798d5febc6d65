/*
 * Request naming the subject and batch whose images are to be loaded.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class cmd_loadImage : cmd_base
    {
        public string subjectCode { get; set; }
        public string batchNumber { get; set; }
    }
}
