/*
 * Finds attached plug-and-play devices from a fixed set of USB vendors and returns their display
 * names; a device matches when its device ID contains any vendor ID in the list.
 */
using QUANONEX.Scanner.Biz;
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Database;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;

namespace QUANONEX.Scanner.Biz
{
    public class biz_usb
    {
        static List<string> vid_list = new List<string>()
        {
            "vid_04da",
            "vid_1083",
            "vid_04a9",
            "vid_040a",
            "vid_29cc",
            "vid_04c5",
            "vid_0638",
            "vid_1402",
            "vid_05da",
            "vid_04b8",
            "vid_3072",
            "vid_064b",
            "vid_3072",
            "vid_03f0"
        };

        public static List<string> get_active()
        {
            var all_dev = USB.AllPnPEntities;

            // Lowercasing the device ID makes the match case-insensitive against the lowercase
            // list, so VID_04DA matches vid_04da.
            var find_all = all_dev.Where(x => vid_list.Exists(y => x.PNPDeviceID.ToLower().Contains(y))).ToList();
            var all = find_all.Select(x => x.Name).ToList();

            return all;
        }
    }
}
