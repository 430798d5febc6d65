/*
 * Lists the WIA scanners, rebuilds scanner_manager from them, and runs a test scan on a chosen
 * scanner.
 */
using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Common;
using WIA;
using System;

using DeviceInfo = WIA.DeviceInfo;

namespace QUANONEX.Scanner.Biz {
    public class ScanTool {
        public string scannerName = "";
        public WIA.Properties scannerProps = null;

        public void GetDeviceInfo() {
            // scanner_manager is emptied first, so after the call it holds exactly one
            // Device_Scanner for each WIA scanner found, or none.
            scanner_manager.Clear();
            DeviceManager deviceManager = new DeviceManagerClass();

            DeviceInfos devices = deviceManager.DeviceInfos;

            foreach (DeviceInfo device in devices) {
                if (device.Type == WIA.WiaDeviceType.ScannerDeviceType) {
                    // scannerProps and scannerName are overwritten for each scanner, so they end
                    // up describing the last one enumerated. A property with no value is listed
                    // empty.
                    scannerProps = device.Properties;
                    foreach(WIA.Property prop in scannerProps) {
                        System.Console.WriteLine(prop.Name + " > " + prop.Value);
                        if(prop.Name == "Name") {
                            scannerName = Convert.ToString(prop.Value);
                        }
                    }
                    Device_Scanner scanner = new Device_Scanner(device);

                    scanner_manager.Add(scanner);
                }
            }
        }

        /// <summary>
        /// 测试
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="scanner"></param>
        /// <param name="test"></param>
        /// <returns></returns>
        public ImageFile test(string dir,Device_Scanner scanner,string test) {
            // Only forwards to ScanTIFFTest, so the return value follows the same rules: null on
            // success.
            return scanner.ScanTIFFTest(dir, test);
        }
    }
}
