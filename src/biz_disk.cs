/*
 * Reports free space on the drive that holds a path, either as short text such as "12G" or as a
 * number of GiB, and turns the configured dataDir's free space into a status code. Every lookup
 * goes through GetHardDiskFreeSpace, which uses only the drive (root) that holds the path, so all
 * folders on one drive report the same value.
 */
using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Common;
using System;
using System.IO;

namespace QUANONEX.Scanner.Biz {
    /// <summary>
    /// 磁盘
    /// </summary>
    public class biz_disk {
        /// <summary>
        /// Paths shorter than three characters return an empty string. Above 10 GiB the value is
        /// truncated to whole units, so 123.7 gives "123G". Below 1 it is shown as megabytes using
        /// a factor of 1000, so 0.42 gives "420M". In between it keeps one decimal, so 3.46 gives
        /// "3.5G". A drive that is not found reads 0 and gives "0M", and any exception gives "--G".
        /// </summary>
        public static String getDataDirLeftSpace(String path) {
            String freeSpaceString = string.Empty;
            try {
                if (path != null && path.Length > 2) {
                    double freeSpace = GetHardDiskFreeSpace(path);
                    if (freeSpace > 10) {
                        freeSpaceString = ((int)freeSpace).ToString() + "G";
                    } else if (freeSpace < 1) {
                        freeSpaceString = ((int)(freeSpace * 1000)).ToString() + "M";
                    } else {
                        freeSpaceString = freeSpace.ToString("0.0") + "G";
                    }
                }
            } catch (Exception ex) {
                freeSpaceString = "--G";
                LogManager.WriteLog(path + Environment.NewLine + ex.Message);
            }
            return freeSpaceString;
        }

        public static double getDataDirLeftSpace_double(String path) {
            // There is no guard here: a null or empty path throws, and check_disk_status catches
            // that.
            double freeSpace = GetHardDiskFreeSpace(path);
            return freeSpace;
        }

        /// <summary>
        /// Picks the drive whose root, such as "D:\" or a mount point like "/", is the longest
        /// start of the full path, ignoring case so that "d:\" matches. The byte count is divided
        /// by 1024³, so the result is in GiB. A path on no listed drive, such as a UNC share,
        /// matches nothing and returns 0.
        /// </summary>
        private static double GetHardDiskFreeSpace(string str_HardDiskName) {
            double totalFreeSpace = 0.0;
            string root = "";
            str_HardDiskName = Path.GetFullPath(str_HardDiskName);
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives) {
                if (str_HardDiskName.StartsWith(drive.Name, StringComparison.OrdinalIgnoreCase) && drive.Name.Length > root.Length) {
                    root = drive.Name;
                    totalFreeSpace = (drive.TotalFreeSpace * 1.0 / (1024 * 1024 * 1024));
                }
            }
            return totalFreeSpace;
        }

        public static ResponseEntity check_disk_status() {
            ResponseEntity result = new ResponseEntity();
            try {
                string path = config_manager.Get("dataDir");
                if (string.IsNullOrEmpty(path)) {
                    result.Status = 520;
                    result.Message = "请先设置数据存放位置";
                } else {
                    double leftSpace = getDataDirLeftSpace_double(path);
                    // Under 0.5 GiB gives 509, under 5 GiB gives 510, and anything else gives 200.
                    // An unmatched drive reads 0 and so gives 509, as does any exception, while a
                    // missing dataDir gives 520.
                    if (leftSpace < 0.5) {
                        result.Status = 509;
                        result.Message = "磁盘剩余空间较少";
                    } else if (leftSpace < 5) {
                        result.Status = 510;
                        result.Message = "磁盘剩余空间较少";
                    } else {
                        result.Status = 200;
                        result.Message = "ok";
                    }
                }
            } catch (Exception ex) {
                LogManager.WriteLog(ex);
                result.Status = 509;
                result.Message = ex.Message;
            }
            return result;
        }
    }
}
