/*
 * Holds one scanner's identity and scan settings, which are used both when TWAIN capabilities are
 * set and when a WIA test scan runs, plus static helpers that re-encode image files. The settings
 * are plain public fields. biz_property_engine_to_scanner fills resolution, ld and dbd, and
 * setPaperSize turns paper size and resolution into pixel sizes. ScanTIFFTest passes these to the
 * WIA item, then transfers one side, or both when duplex is true, into LZW-compressed TIFF files.
 */
using Saraff.Twain;
using WIA;
using System;
using Newtonsoft.Json;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

using DeviceInfo = WIA.DeviceInfo;

namespace QUANONEX.Scanner.Biz {
    /// <summary>
    /// 扫描仪实例
    /// </summary>
    public partial class Device_Scanner {
        public string deviceName;
        /// <summary>
        /// Set by the constructor from the device name; loadScannerProperty matches it to pick a
        /// config entry.
        /// </summary>
        public string manufacturer;
        /// <summary>
        /// Readonly, so only a constructor can set it. The string constructor leaves it null, and
        /// ScanTIFFTest needs it to connect.
        /// </summary>
        public readonly DeviceInfo _deviceInfo;
        public Twain32.Enumeration Brightness;
        public Twain32.Enumeration Contrasts;
        public int isActive = 0;
        public Boolean isTwain = false;
        public int dsIndex {
            get;
            set;
        } /// 支持的扫描分辨率 
        /// <summary>
        /// Dots per inch. setPaperSize also reads it, so change it before calling that method.
        /// </summary>
        public int resolution = 200;
        /// 支持的扫描亮度
        public int ld = 0;
        /// 支持的扫描对比度
        public int dbd = 0;
        public PaperSize zz = PaperSize.A3;
        /// <summary>
        /// Defaults for A3 at 200 dpi: 297 × 200 / 25.4 = 2338.6, rounded up to 2339, and 420 × 200
        /// / 25.4 = 3307.1, rounded up to 3308. They do not follow later changes to resolution
        /// until setPaperSize runs.
        /// </summary>
        public int width_pixel = (int)Math.Ceiling(297 * 200 / 25.4);
        public int height_pixel = (int)Math.Ceiling(420 * 200 / 25.4);
        public int colorMode = 131072;

        public void setPaperSize(PaperSize zz) {
            this.zz = zz;
            //调用设置扫描仪分辨率，纸张大小（用于调整扫描仪分辨率）
            int width = 210, height = 297;
            // Sizes in millimetres; any other enum value keeps A4's 210 × 297.
            if (this.zz == PaperSize.A4) {
                width = 210;
                height = 297;
            } else if (this.zz == PaperSize.A3) {
                width = 297;
                height = 420;
            } else if (this.zz == PaperSize.K16) {
                width = 195;
                height = 270;
            } else if (this.zz == PaperSize.K8) {
                width = 270;
                height = 390;
            }
            // Converts millimetres to pixels, rounding up; resolution * width is an int product
            // before the division. For example, A4 at 300 dpi gives 63000 / 25.4 = 2480.3, so 2481
            // wide, and 89100 / 25.4 = 3507.9, so 3508 high.
            width_pixel = (int)Math.Ceiling(resolution * width / 25.4);
            height_pixel = (int)Math.Ceiling(resolution * height / 25.4);
        }

        public Boolean duplex = true;
        public int BrightnessBaseIndex = 0;
        public int ContrastsBaseIndex = 0;
        public Boolean openSourceReady = false;
        public Boolean isChoose = false;

        /// <summary>
        /// Marks the instance as TWAIN and derives manufacturer by case-insensitive substring
        /// match. The first match in the order shown wins, so a name containing both canon and hp
        /// becomes CANON. No match gives an empty string, which loads no config.
        /// </summary>
        public Device_Scanner(string deviceName) {
            isTwain = true;
            this.deviceName = deviceName;
            if (deviceName.ToLower().Contains("canon")) {
                manufacturer = "CANON";
            } else if (deviceName.ToLower().Contains("panasonic")) {
                manufacturer = "Panasonic";
            } else if (deviceName.ToLower().Contains("kodak")) {
                manufacturer = "Kodak";
            } else if (deviceName.ToLower().Contains("epson")) {
                manufacturer = "Epson";
            } else if (deviceName.ToLower().Contains("hp")) {
                manufacturer = "HP";
            } else if (deviceName.ToLower().Contains("huago")) {
                manufacturer = "HUAGO";
            } else {
                manufacturer = "";
            }
        }

        /// <summary>
        /// 图片压缩
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        public static void zipImage(String src, String dst, Boolean delSrc) {
            EncoderParameters ep = new EncoderParameters(1);
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionLZW);

            System.Drawing.Bitmap srcBit = new System.Drawing.Bitmap(src);

            ImageCodecInfo ici = GetEncoderInfo("image/tiff");
            try {
                srcBit.Save(dst, ici, ep);
            } finally {
                srcBit.Dispose();
            }
            srcBit = null;
            if (delSrc) {
                File.Delete(src);
            }
        }

        /// <summary>
        /// JPEG图片压缩
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <param name="delSrc"></param>
        public static void zipImage_jpeg(String src, String dst, Boolean delSrc) {
            EncoderParameters ep = new EncoderParameters(1);
            // The JPEG encoder takes a quality, not a compression scheme; 75 is its default.
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 75L);

            System.Drawing.Bitmap srcBit = new System.Drawing.Bitmap(src);

            ImageCodecInfo ici = GetEncoderInfo("image/jpeg");
            try {
                srcBit.Save(dst, ici, ep);
            } finally {
                srcBit.Dispose();
            }
            srcBit = null;
            if (delSrc) {
                File.Delete(src);
            }
        }

        public ImageFile ScanTIFFTest(string dir, string test) {
            Device device = _deviceInfo.Connect();
            SetWIAProperty(device.Properties, 3088, 5);//进纸器双面
            SetWIAProperty(device.Properties, 3096, 1);//扫描页数
            CommonDialogClass cd = new CommonDialogClass();
            WIA.Item item = device.Items[1];
            try {
                AdjustScannerSettings(item, resolution, 0, 0, width_pixel, height_pixel, ld, dbd, colorMode);
                // ShowTransfer's third argument makes a cancelled transfer raise a COMException
                // instead of returning null, so cancelling reaches the catch below.
                ImageFile imageFileA = (cd.ShowTransfer(item, WIA.FormatID.wiaFormatTIFF, true) as ImageFile); //然后把图片保存起来 ，图片名称为"测试_A.tif" 和 "测试_B.tif" 
                if (imageFileA != null) {
                    // WIA's own file is first written to a _tmp path, then re-encoded by zipImage
                    // under the final name. delSrc is false, so the _tmp files stay in dir. Both
                    // names carry a timestamp down to milliseconds.
                    string tempSavePath = dir + Path.DirectorySeparatorChar + "_tmp" + DateTime.Now.ToString("MMddHHmmssfff") + ".tif";
                    string savePath = dir + Path.DirectorySeparatorChar + "测试" + DateTime.Now.ToString("MMddHHmmssfff") + "_A.tif";
                    imageFileA.SaveFile(tempSavePath);
                    zipImage(tempSavePath, savePath, false);
                }
                if (duplex) {
                    // A second transfer from the same item gives the back side.
                    ImageFile imageFileB = (cd.ShowTransfer(item, WIA.FormatID.wiaFormatTIFF, true) as ImageFile); //然后把图片保存起来 ，图片名称为"测试_A.tif" 和 "测试_B.tif" 
                    if (imageFileB != null) {
                        string tempSavePath = dir + Path.DirectorySeparatorChar + "_tmp" + DateTime.Now.ToString("MMddHHmmssfff") + ".tif";
                        string savePath = dir + Path.DirectorySeparatorChar + "测试" + DateTime.Now.ToString("MMddHHmmssfff") + "_B.tif";
                        imageFileB.SaveFile(tempSavePath);
                        zipImage(tempSavePath, savePath, false);
                    }
                }

                Process.Start("explorer.exe", dir);//winform 打开Explorer.exe 类型
                // Success returns null. A handled COM error returns a new, empty ImageFileClass,
                // and any other COM error is rethrown.
                return null;
            } catch (System.Runtime.InteropServices.COMException ex) {
                Console.WriteLine(ex.ToString());
                Console.WriteLine(ex.ErrorCode);
                Console.WriteLine(ex.Message);

                // ErrorCode is a signed HRESULT, negative for failures, so it is cast to uint
                // before being compared with the positive decimal constants.
                uint errorCode = (uint)ex.ErrorCode;

                if (errorCode == 2149646342)// 扫描仪状态错误
                {
                    MessageBox.Show("扫描仪状态错误");
                } else if (errorCode == 2149646436)//取消扫描
                {
                    MessageBox.Show("取消扫描");
                } else if (errorCode == 2149646339)//请放入要扫描的纸张
                {
                    MessageBox.Show("请放入要扫描的纸张");
                } else {
                    throw ex;
                }
            }
            return new WIA.ImageFileClass();
        }

        /// <summary>
        /// Searches the installed GDI+ encoders one by one for the MIME type and throws when none
        /// matches.
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(string mimeType) {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();

            for (int j = 0; j < encoders.Length; ++j) {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }

            throw new Exception(mimeType + " mime type not found in ImageCodecInfo");
        }

        private static void showPropValues(IProperties ps) {
            foreach (WIA.Property p in ps) {
                // Value can be null, hence the null-conditional operator.
                System.Console.WriteLine(p.Type.ToString() + ">" + p.SubType.ToString() + ">" + p.PropertyID + " > " + p.Name + " > " + p.Value?.ToString());
            }
        }
    }
}
