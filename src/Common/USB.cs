/*
 * Each read of AllPnPEntities runs a new WMI query over Win32_PnPEntity and builds a fresh list. A
 * device without a PNPDeviceID gets an empty string, while a missing Name stays null. The searcher
 * is disposed once the list is built.
 */
using QUANONEX.Scanner.Biz;
using System.Collections.Generic;
using System.Management;

namespace QUANONEX.Scanner.Common
{
    public class USB
    {
        /// <summary>
        /// 当前连接的即插即用设备
        /// </summary>
        public static List<PnPEntityInfo> AllPnPEntities
        {
            get
            {
                List<PnPEntityInfo> list = new List<PnPEntityInfo>();
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
                {
                    foreach (ManagementBaseObject entity in searcher.Get())
                    {
                        list.Add(new PnPEntityInfo
                        {
                            PNPDeviceID = entity["PNPDeviceID"] as string ?? "",
                            Name = entity["Name"] as string
                        });
                    }
                }
                return list;
            }
        }
    }
}
