namespace QUANONEX.Scanner.Biz
{
    /// <summary>
    /// Describes one scanned file, carrying the batch position and the scan command fields it
    /// inherits.
    /// </summary>
    public class file_info:file_batch_info
    {
        public string file_full_name { get; set; }
        public string file_name { get; set; }
        public string file_path { get; set; }
        public string file_ext { get; set; }
        /// <summary>
        /// Sequence number of the file.
        /// </summary>
        public long SN { get; set; }
    }
}
