/*
 * Request to scan a template for a subject and batch, with paper schema, dpi and useDriveUI
 * values.
 */
namespace QUANONEX.Scanner.Biz.Socket
{
    public class cmd_scanTemplate:cmd_base
    {
        public string subjectCode { get; set; }
        public string batchNumber { get; set; }
        public int paperSchema { get; set; }
        public int dpi { get; set; }
        public int useDriveUI { get; set; }
    }
}
