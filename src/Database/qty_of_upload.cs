/*
 * Holds the counts of pages uploaded successfully and unsuccessfully in one batch.
 */
namespace QUANONEX.Scanner.Database
{
    /// <summary>
    /// 批次上传成功、失败数量
    /// </summary>
    public class qty_of_upload
    {
        public int qty_success { get; set; }
        public int qty_fail { get; set; }
    }
}
