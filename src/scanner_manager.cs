/*
 * Tracks the TWAIN scanners the application offers and which one is current. Add collects the
 * engine's sources into tw_scanner_list. refresh_scanner_list publishes a copy of that list as
 * scanner_list whenever the set of names differs. The lookups, set_current and set_chosen work only
 * on the published list, and get_final_list narrows the TWAIN sources to brands whose USB device is
 * attached.
 */
using QUANONEX.Scanner.Common;
using Saraff.Twain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QUANONEX.Scanner.Biz
{
    public class scanner_manager
    {
        /// <summary>
        /// Both lists start empty, so lookups and counts never meet null.
        /// </summary>
        static scanner_manager()
        {
            scanner_list = new List<Device_Scanner>();
            tw_scanner_list = new List<Device_Scanner>();
        }

        private static List<Device_Scanner> scanner_list { get; set; }
        private static List<Device_Scanner> tw_scanner_list { get; set; }

        public static List<Device_Scanner> Scanner_List
        {
            get
            {
                // Returns the live list object, not a copy.
                return scanner_list;
            }
        }

        public static Device_Scanner get_scanner(string scanner_name)
        {
            return scanner_list.FirstOrDefault(x => x.deviceName == scanner_name);
        }

        public static Device_Scanner get_scanner(int source_index)
        {
            return scanner_list.FirstOrDefault(x => x.dsIndex == source_index);
        }

        public static Device_Scanner get_current()
        {
            // Returns the source last picked by set_current, or null when none is flagged, as
            // after a refresh.
            return scanner_list.FirstOrDefault(x => x.openSourceReady == true);
        }

        public static void set_current(int source_index)
        {
            // At most one source ends up flagged. The matching index gets openSourceReady and
            // isActive 1, and every other source is reset, so an index that matches nothing clears
            // them all.
            foreach (var _scanner in scanner_list)
            {
                if (_scanner.dsIndex == source_index)
                {
                    _scanner.openSourceReady = true;
                    _scanner.isActive = 1;
                }
                else
                {
                    _scanner.openSourceReady = false;
                    _scanner.isActive = 0;
                }
            }
        }

        public static void set_chosen(int source_index)
        {
            // This flag is independent of the current one; set_current never touches isChoose.
            foreach (var _scanner in scanner_list)
            {
                if (_scanner.dsIndex == source_index)
                {
                    _scanner.isChoose = true;
                }
                else
                {
                    _scanner.isChoose = false;
                }
            }
        }

        public static void Add(Device_Scanner scanner)
        {
            // The source goes only into the TWAIN list. It is not offered until
            // refresh_scanner_list publishes it.
            tw_scanner_list.Add(scanner);
        }

        public static void Clear()
        {
            scanner_list.Clear();
            tw_scanner_list.Clear();
        }

        private static List<Device_Scanner> get_final_list()
        {
            List<Device_Scanner> final_list = new List<Device_Scanner>();

            // Each attached USB device name picks the TWAIN sources whose names contain the same
            // brand keyword. The "KV-" case filters by the same keyword as the branch above it.
            List<string> new_list = biz_usb.get_active();

            reload_base_list_when_panasonic(new_list);

            foreach (var device in new_list)
            {
                if (device.ToUpper().Contains("CANON"))
                {
                    List<Device_Scanner> temp_source = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("CANON")).ToList();
                    final_list.AddRange(temp_source);
                }
                else if (device.ToUpper().Contains("KODAK"))
                {
                    List<Device_Scanner> temp_source = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("KODAK")).ToList();
                    final_list.AddRange(temp_source);
                }
                else if (device.ToUpper().Contains("PANASONIC"))
                {
                    List<Device_Scanner> temp_source = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("PANASONIC")).ToList();
                    final_list.AddRange(temp_source);
                }
                else if (device.ToUpper().Contains("KV-"))
                {
                    List<Device_Scanner> temp_source = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("PANASONIC")).ToList();
                    final_list.AddRange(temp_source);
                }
                else if (device.ToUpper().Contains("HUAGO"))
                {
                    List<Device_Scanner> temp_source = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("HUAGO")).ToList();
                    // Narrows the list by the first of "100", "200", "300" or "400" found in the
                    // USB name: a USB name containing "200" keeps only sources whose names contain
                    // "200". With none of them, all of this brand's sources stay.
                    if (device.Contains("100"))
                    {
                        temp_source = temp_source.Where(x => x.deviceName.Contains("100")).ToList();
                    }
                    else if (device.Contains("200"))
                    {
                        temp_source = temp_source.Where(x => x.deviceName.Contains("200")).ToList();
                    }
                    else if (device.Contains("300"))
                    {
                        temp_source = temp_source.Where(x => x.deviceName.Contains("300")).ToList();
                    }
                    else if (device.Contains("400"))
                    {
                        temp_source = temp_source.Where(x => x.deviceName.Contains("400")).ToList();
                    }
                    final_list.AddRange(temp_source);
                }
                else if (device.ToUpper().Contains("EPSON"))
                {
                    List<Device_Scanner> temp_source = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("EPSON")).ToList();
                    final_list.AddRange(temp_source);
                }
            }

            //兼容其他品牌，实际上应该是没有其他品牌进来了cm-v201
            if (tw_scanner_list.Count(x => x.deviceName.ToUpper().Contains("HP")) > 0)
            {
                List<Device_Scanner> temp_source = tw_scanner_list.Where(x => x.deviceName.ToUpper().Contains("HP")).ToList();
                final_list.AddRange(temp_source);
            }
            return final_list;
        }

        public static bool refresh_scanner_list()
        {
            bool is_refresh = false;
            List<Device_Scanner> new_list = tw_scanner_list;

            var compare_list1 = true;
            //比较a+b，是否有b变化
            for (int i = 0; i < new_list.Count; i++)
            {
                var item = scanner_list.FirstOrDefault(x => x.deviceName == new_list[i].deviceName);
                if (item == null)
                {
                    compare_list1 = false;
                }
            }

            //比较b+a，是否有a变化
            var compare_list2 = true;
            foreach (var device in scanner_list)
            {
                var item = new_list.FirstOrDefault(x => x.deviceName == device.deviceName);
                if (item == null)
                {
                    compare_list2 = false;
                    break;
                }
            }

            //两种对比，出现了变化 才需要执行
            is_refresh = compare_list1 && compare_list2;
            if (!is_refresh)
            {
                //覆盖 存在的list
                // A copy, so the next load into tw_scanner_list is compared against this one.
                scanner_list = new List<Device_Scanner>(new_list);

                // Resets the current and active flags on every source whose index is not -1, so a
                // source must be picked again with set_current.
                set_current(-1);

            }
            return is_refresh;
        }

        private static void reload_base_list_when_panasonic(List<string> new_list)
        {
            // Skipped while scan_state is true. When the number of attached USB names containing
            // "KV-" or the keyword differs from the matching published sources, and at least one
            // is attached, the TWAIN source list is reloaded: 1 attached against 0 published
            // triggers a reload.
            if (!config_environment.scan_state)
            {
                int usb_count = new_list.Count(x => x.ToUpper().Contains("KV-") || x.ToUpper().Contains("PANASONIC"));
                int published_count = scanner_list.Count(x => x.deviceName.ToUpper().Contains("KV-") || x.deviceName.ToUpper().Contains("PANASONIC"));

                if (usb_count != published_count && usb_count > 0)
                {
                    engine_twain32.Engine.load_tw_scanner_list();
                }
            }
        }
    }
}
