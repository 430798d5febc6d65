/*
 * Shared enums, a PnP device record, and the callback delegates through which the socket handlers
 * reach the host for scanner switching, scan start and upload notices.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace QUANONEX.Scanner.Biz
{
    public enum PaperSize : int
    {
        [Description("A3")]
        A3 = 0,
        [Description("A4")]
        A4 = 1,
        [Description("8开")]
        K8 = 2,
        /// <summary>
        /// K16 is 11, not 3, so the values are not contiguous.
        /// </summary>
        [Description("16开")]
        K16 = 11,
    }

    public struct PnPEntityInfo
    {
        public string PNPDeviceID;
        public string Name;
        public string Description;
        public string Service;
        public string Status;
        public ushort VendorID;
        public ushort ProductID;
        public Guid ClassGuid;
    }

    public enum ScanType : int
    {
        [Description("正式扫描")]
        Formal = 0,
        [Description("网页端测试")]
        Test_From_Web = 1,
        [Description("网页端测试 第三方")]
        Test_3rd_Party = 2,
        [Description("扫描模板")]
        ScanTemplate = 3,
        /// <summary>
        /// The two panel test types make biz_scanFinish send nothing when no file entity is given;
        /// only Formal and Test_From_Web send scanFinishBatch.
        /// </summary>
        [Description("界面测试 单页")]
        Test_Panel_1_Side = 11,
        [Description("界面测试 双页")]
        Test_Panel_2_Sides = 12,
    }

    public enum TwCapExt : ushort
    {
        /// <summary>
        /// 32768 is 0x8000, where TWAIN's custom capability range begins; bRemoveBorder sits 37
        /// above it.
        /// </summary>
        CustomBase = 32768,
        bRemoveBorder = 32805,
    }

    public delegate Task<ResponseEntity> del_change_scanner(Device_Scanner scanner);

    public delegate void del_http_notify(upload_item result);

    public delegate void del_http_notify2(string result);

    public delegate void del_notify_startScan(string url);

    public delegate void del_on_net_broken();

    public enum upload_type_enum : int
    {
        normal = 1,
        reUpload = 2,
    }
}
