using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Common.Entity;
using QUANONEX.Scanner.Common.Tools;
using Saraff.Twain;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;

namespace QUANONEX.Scanner.Biz
{
    /// <summary>
    /// Static registry of scanners. scanner_list is what callers see, and tw_scanner_list is filled
    /// by Add from the TWAIN sources.
    /// </summary>
    public class scanner_manager
    {
        static scanner_manager()
        {
            scanner_list = new List<Device_Scanner>();

            tw_scanner_list = new List<Device_Scanner>();
        }

        /// <summary>
        /// After a refresh that finds a difference, this holds the same list instance as
        /// tw_scanner_list, so later Add and Clear calls affect both.
        /// </summary>
        private static List<Device_Scanner> scanner_list { get; set; }
        private static List<Device_Scanner> tw_scanner_list { get; set; }

        public static List<Device_Scanner> Scanner_List
        {
            get
            {
                return scanner_list;
            }
        }

        /// <summary>
        /// Returns null when no entry has this exact, case-sensitive name.
        /// </summary>
        public static Device_Scanner get_scanner(string scanner_name)
        {
            return scanner_list.FirstOrDefault(x => x.deviceName == scanner_name);
        }
        public static Device_Scanner get_scanner(int source_index)
        {
            return scanner_list.FirstOrDefault(x => x.dsIndex == source_index);
        }

        /// <summary>
        /// The current scanner is the first entry with openSourceReady set, or null if none is set.
        /// </summary>
        public static Device_Scanner get_current()
        {
            return scanner_list.FirstOrDefault(x => x.openSourceReady == true);
        }

        /// <summary>
        /// Exactly the entries whose dsIndex matches become current. An index that matches no entry
        /// clears the flag on every entry.
        /// </summary>
        public static void set_current(int source_index)
        {
            foreach (var item in scanner_list)
            {
                if (item.dsIndex == source_index)
                {
                    item.openSourceReady = true;

                    item.isActive = 1;
                }
                else
                {
                    item.openSourceReady = false;

                    item.isActive = 0;
                }
            }
        }

        /// <summary>
        /// Chosen is tracked apart from current, so the chosen scanner and the open one can differ.
        /// </summary>
        public static void set_chosen(int source_index)
        {
            foreach (var item in scanner_list)
            {
                if (item.dsIndex == source_index)
                {
                    item.isChoose = true;
                }
                else
                {
                    item.isChoose = false;
                }
            }
        }

        /// <summary>
        /// Only tw_scanner_list grows here. scanner_list picks up the new entry on the next
        /// refresh_scanner_list.
        /// </summary>
        public static void Add(Device_Scanner scanner)
        {
            tw_scanner_list.Add(scanner);
        }

        public static void Clear()
        {
            scanner_list.Clear();

            tw_scanner_list.Clear();
        }

        /// <summary>
        /// 从底层获取最新扫描仪列表
        /// </summary>
        /// <returns></returns>
        private static List<Device_Scanner> get_final_list()
        {
            // Runs before matching because it may reload the TWAIN sources when the Panasonic
            // count differs.
            var active_list = biz_usb.get_active();

            reload_base_list_when_panasonic(active_list);

            var final_list = new List<Device_Scanner>();

            // Each active USB name adds every TWAIN source of its brand. Two USB devices of one
            // brand add that brand's sources twice, and names with no known brand add nothing.
            foreach (var item in active_list)
            {
                if (item.ToUpper().Contains("CANON"))
                {
                    var a1 = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("CANON")).ToList();

                    final_list.AddRange(a1);
                }
                else if (item.ToUpper().Contains("KODAK"))
                {
                    var a1 = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("KODAK")).ToList();

                    final_list.AddRange(a1);
                }
                else if (item.ToUpper().Contains("PANASONIC"))
                {
                    var a1 = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("PANASONIC")).ToList();

                    final_list.AddRange(a1);
                }
                else if (item.ToUpper().Contains("KV-"))
                {
                    var a1 = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("PANASONIC")).ToList();

                    final_list.AddRange(a1);
                }
                else if (item.ToUpper().Contains("HUAGO"))
                {
                    var a1 = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("HUAGO")).ToList();

                    // The model number narrows Huago sources. A name such as "HUAGO 200" keeps
                    // only sources whose name contains "200". Only the first of 100, 200, 300 or
                    // 400 found is applied.
                    if (item.Contains("100")) a1 = a1.Where(x => x.deviceName.Contains("100")).ToList();
                    else if (item.Contains("200")) a1 = a1.Where(x => x.deviceName.Contains("200")).ToList();
                    else if (item.Contains("300")) a1 = a1.Where(x => x.deviceName.Contains("300")).ToList();
                    else if (item.Contains("400")) a1 = a1.Where(x => x.deviceName.Contains("400")).ToList();

                    final_list.AddRange(a1);
                }
                else if (item.ToUpper().Contains("EPSON"))
                {
                    var a1 = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("EPSON")).ToList();

                    final_list.AddRange(a1);
                }
            }

            // HP sources are added whenever TWAIN lists them, whether or not a USB device was
            // detected.
            if (tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("HP")).Count() > 0)
            {
                var a1 = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("HP")).ToList();

                final_list.AddRange(a1);
            }


            return final_list;
        }

        /// <summary>
        /// 刷新可用扫描仪,并且检测是否有变化
        /// </summary>
        /// <returns></returns>
        public static bool refresh_scanner_list()
        {
            // Returns true only when scanner_list and tw_scanner_list hold the same set of names
            // in both directions.
            var changed = false;

            var new_list = tw_scanner_list;

            var result_1 = true;

            for (int i = 0; i < new_list.Count; i++)
            {
                var current = scanner_list.FirstOrDefault(x => x.deviceName == new_list[i].deviceName);

                if (current == null)
                {
                    result_1 = false;
                    break;
                }
            }



            var result_2 = true;

            foreach (var item in scanner_list)
            {
                var current = new_list.FirstOrDefault(x => x.deviceName == item.deviceName);

                if (current == null)
                {
                    result_2 = false;
                    break;
                }
            }

            // result_1 checks that every TWAIN name is known, and result_2 checks that every known
            // name is still present. Both must hold.
            changed = result_1 && result_2;


            // On any difference, the TWAIN list becomes the visible list and every entry loses its
            // current flag.
            if (!changed)
            {
                scanner_list = new_list;

                set_current(-1);
            }

            return changed;
        }

        /// <summary>
        /// 如果松下扫描仪数量有变化，重新加载扫描仪列表
        /// </summary>
        /// <param name="new_list"></param>
        private static void reload_base_list_when_panasonic(List<string> new_list)
        {
            // This is skipped during a scan so the source list is not reloaded mid-scan.
            if (config_environment.scan_state) return;


            var a = new_list.Count(x => x.ToUpper().Contains("KV-") || x.ToUpper().Contains("PANASONIC"));

            var b = scanner_list.Count(x => x.deviceName.ToUpper().Contains("KV-") || x.deviceName.ToUpper().Contains("PANASONIC"));


            // The reload happens only when Panasonic devices exist and their count differs from
            // the known list. All of them being unplugged does not trigger it.
            if (a != b && a > 0)
            {
                //新加扫描仪的..加载原始带有UI的
                engine_twain32.Engine.load_tw_scanner_list();
            }

        }
    }
}
