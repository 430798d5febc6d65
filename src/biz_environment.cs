/*
 * Converts stored configuration codes into paper sizes, scan types and a flag, and makes sure a
 * persistent client ID exists.
 */
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Database;
using System;

namespace QUANONEX.Scanner.Biz
{
    public class biz_environment
    {
        /// <summary>
        /// Numeric codes 3, 4, 8 and 16 select a size; any other value, such as 5, falls back to
        /// A4.
        /// </summary>
        public static PaperSize get_paper_size(int size)
        {
            switch (size)
            {
                case 3:
                    return PaperSize.A3;
                case 4:
                    return PaperSize.A4;
                case 8:
                    return PaperSize.K8;
                case 16:
                    return PaperSize.K16;
                default:
                    return PaperSize.A4;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "a3" yields the A4 default; the number returned
        /// is the code the int overload accepts.
        /// </summary>
        public static Tuple<int, PaperSize> get_paper_size(string size)
        {
            switch (size)
            {
                case "A3":
                    return new Tuple<int, PaperSize>(3, PaperSize.A3);
                case "A4":
                    return new Tuple<int, PaperSize>(4, PaperSize.A4);
                default:
                    return new Tuple<int, PaperSize>(4, PaperSize.A4);
            }
        }

        public static ScanType get_scan_type(int data)
        {
            switch (data)
            {
                case 0:
                    return ScanType.Formal;
                case 1:
                    return ScanType.Test_From_Web;
                case 2:
                    return ScanType.Test_3rd_Party;
                default:
                    return ScanType.Test_Panel_1_Side;
            }
        }

        /// <summary>
        /// Only 1 yields false; 0, 2 or any other value yields true.
        /// </summary>
        public static bool get_ab(int data)
        {
            if (data == 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Reuses the stored ID, or on first run generates a GUID and saves it, then publishes it
        /// to config_environment; run it before reading config_environment.unique_client_id.
        /// </summary>
        public static void init_unique_client_id()
        {
            string unique_key = "unique_client_id";

            string unique_id = config_manager.Get(unique_key);
            if (string.IsNullOrEmpty(unique_id) == true)
            {
                unique_id = Guid.NewGuid().ToString();
                config_manager.Set(unique_key, unique_id);
            }

            config_environment.unique_client_id = unique_id;
        }
    }
}
