/*
 * Fills a Device_Scanner's brightness (ld), contrast (dbd) and resolution from a settings string
 * chosen by manufacturer and read through config_manager. Set only forwards the scanner to
 * loadScannerProperty. Every exception is logged and swallowed, so a bad setting leaves the
 * scanner's defaults, or values that were only partly applied, in place.
 */
using Saraff.Twain;

using QUANONEX.Scanner.Common;
using System;

namespace QUANONEX.Scanner.Biz  {
    class biz_property_engine_to_scanner {
        public static void Set(Twain32 engine, Device_Scanner scanner) {
            try {
                loadScannerProperty(scanner);
            } catch (Exception ex) {
                LogManager.WriteLog(ex);
            }
        }

        private static void loadScannerProperty(Device_Scanner scanner) {
            try {
                string manufacturer = scanner.manufacturer;
                string propString = "";
                // The first three checks are case-sensitive and the rest upper-case the name
                // first. The manufacturer strings set by the Device_Scanner constructor (CANON,
                // Panasonic, Kodak, Epson, HP, HUAGO) each match one branch, and Epson, HP and
                // HUAGO reuse PanasonicConfig. An empty manufacturer leaves propString empty, so
                // nothing changes.
                if (manufacturer.Contains("CANON")) {
                    propString = config_manager.Get("CannonConfig");
                } else if (manufacturer.Contains("Panasonic")) {
                    propString = config_manager.Get("PanasonicConfig");
                } else if (manufacturer.Contains("Kodak")) {
                    propString = config_manager.Get("KodakConfig");
                } else if (manufacturer.ToUpper().Contains("EPSON")) {
                    propString = config_manager.Get("PanasonicConfig");
                } else if (manufacturer.ToUpper().Contains("HP")) {
                    propString = config_manager.Get("PanasonicConfig");
                } else if (manufacturer.ToUpper().Contains("HUAGO")) {
                    propString = config_manager.Get("PanasonicConfig");
                }
         
                if (propString != null && propString.Length > 0) {
                    // For example, "ld=10;dbd=5;dpi=300" sets ld to 10, dbd to 5 and resolution to
                    // 300. Pairs without exactly one '=' are skipped, and so are unknown keys. A
                    // non-numeric value throws into the catch below, and any pairs before it have
                    // already been applied.
                    string[] pairs = propString.Split(';');
                    foreach (var item in pairs) {
                        string[] pair = item.Split('=');
                        if (pair.Length == 2) {
                            if (pair[0].Equals("ld")) {
                                scanner.ld = int.Parse(pair[1]);
                            }
                            if (pair[0].Equals("dbd")) {
                                scanner.dbd = int.Parse(pair[1]);
                            }
                            if (pair[0].Equals("dpi")) {
                                scanner.resolution = int.Parse(pair[1]);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                LogManager.WriteLog(ex);
            }
        }
    }
}
