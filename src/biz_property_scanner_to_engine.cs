/*
 * Writes the current settings onto an open TWAIN source through Twain32 capabilities in a fixed
 * order: pixel type, bit depth, file transfer, BMP file format, border removal, paper size, feeder
 * and duplex, brightness and contrast, resolution, and finally ShowUI. Values come from the global
 * config_environment and from the Device_Scanner, whose ld, dbd and resolution are filled by
 * biz_property_engine_to_scanner. Most steps catch their own errors, but set_AB and the resolution
 * calls do not. Their exceptions stop Set part way, with the earlier settings already applied.
 */
using Saraff.Twain;

using QUANONEX.Scanner.Common;
using System;

namespace QUANONEX.Scanner.Biz  {
    public class biz_property_scanner_to_engine {
        /// <summary>
        /// Capability id in TWAIN's custom range (0x8000 and above), so only sources that define it
        /// respond. set_removeBorder sets it to 1 only when the source lists 1 as an allowed value.
        /// </summary>
        private const TwCap RemoveBorderCap = (TwCap)TwCapExt.bRemoveBorder;

        public static void Set(Twain32 engine, Device_Scanner scanner) {
            set_gray(engine);
            set_bitDepth(engine);
            set_file_mode(engine);
            set_file_type(engine);

            // Kodak sources are never sent the custom border capability.
            if (!scanner.deviceName.ToUpper().Contains("KODAK")) {
                set_removeBorder(engine);
            }
            set_paper(engine, scanner);
            set_AB(engine);
            try {
                // Brightness and contrast failures are dropped without logging, and the source
                // keeps its own values.
                engine.Capabilities.Brightness.Set(scanner.ld);
            } catch (Exception ex) {
            }
            try {
                engine.Capabilities.Contrast.Set(scanner.dbd);
            } catch (Exception ex) {
            }
            // X and Y get the same value, so the scanned pixels stay square.
            engine.Capabilities.XResolution.Set(scanner.resolution);
            engine.Capabilities.YResolution.Set(scanner.resolution);
            engine.ShowUI = config_environment.use_source_ui;
        }

        /// <summary>
        /// Clears the supported sizes first, then reads AutoSize. If its text contains "not", a
        /// fixed size is chosen from paper_size; otherwise the source's automatic size detection is
        /// switched on. K8 and K16 have no TWAIN size of their own and map to A3 and A4, so
        /// paper_size K16 sets TwSS.A4. A "Data parameter out of range" error is not logged; any
        /// other failure is.
        /// </summary>
        private static void set_paper(Twain32 engine, Device_Scanner scanner) {
            try {
                try {
                    engine.Capabilities.SupportedSizes.Reset();
                } catch (Exception ex) {
                    LogManager.WriteLog(ex);
                }
                var autoSize = engine.Capabilities.AutoSize.ToString().ToLower();
                if (autoSize.Contains("not")) {
                    if (config_environment.paper_size == PaperSize.A3) {
                        engine.Capabilities.SupportedSizes.Set(TwSS.A3);
                    }
                    if (config_environment.paper_size == PaperSize.A4) {
                        engine.Capabilities.SupportedSizes.Set(TwSS.A4);
                    }
                    if (config_environment.paper_size == PaperSize.K8) {
                        engine.Capabilities.SupportedSizes.Set(TwSS.A3);
                    }
                    if (config_environment.paper_size == PaperSize.K16) {
                        engine.Capabilities.SupportedSizes.Set(TwSS.A4);
                    }
                } else {
                    engine.SetCap(TwCap.AutoSize, true);
                }
            } catch (Exception ex) {
                if (!ex.Message.Contains("Data parameter out of range")) {
                    LogManager.WriteLog(ex);
                }
            }
        }

        /// <summary>
        /// The feeder is always enabled. Formal scans set XferCount to -1, which in TWAIN means
        /// transfer every available page, and duplex follows scan_ab. Other scan types take a
        /// single sheet: two transfers when duplex (front and back), one when simplex.
        /// </summary>
        private static void set_AB(Twain32 engine) {
            engine.Capabilities.FeederEnabled.Set(true);//自动送纸
            if (config_environment.scan_type == ScanType.Formal) {
                engine.Capabilities.XferCount.Set(-1);
                if (config_environment.scan_ab) {

                    engine.Capabilities.DuplexEnabled.Set(true);
                } else {

                    engine.Capabilities.DuplexEnabled.Set(false);
                }
            } else {

                if (config_environment.scan_ab) {
                    engine.Capabilities.XferCount.Set(2);
                    engine.Capabilities.DuplexEnabled.Set(true);
                } else {
                    engine.Capabilities.XferCount.Set(1);
                    engine.Capabilities.DuplexEnabled.Set(false);
                }
            }

        }

        /// <summary>
        /// Lists the pixel types the source offers by name, then asks for Gray when isColor is 0 or
        /// RGB when it is 1, in each case only if the type is offered. Any other isColor value, or
        /// a type that is not offered, leaves the source's current pixel type.
        /// </summary>
        private static void set_gray(Twain32 engine) {
            bool bw = false;
            bool gray = false;
            bool rgb = false;
            var enums = engine.Capabilities.PixelType.Get();
            for (int i = 0; i < enums.Count; i++) {
                if (enums[i].ToString().Equals("BW")) bw = true;
                if (enums[i].ToString().Equals("Gray")) gray = true;
                if (enums[i].ToString().Equals("RGB")) rgb = true;
            }
            if (config_environment.web_parameter.isColor == 0) {
                if (gray) {
                    try {
                        engine.Capabilities.PixelType.Set(TwPixelType.Gray);
                    } catch (Exception ex) {
                        LogManager.WriteLog("Error set PixelType GRAY " + ex.Message);
                    }
                }
            } else if (config_environment.web_parameter.isColor == 1) {//彩色
                if (rgb) {
                    try {
                        engine.Capabilities.PixelType.Set(TwPixelType.RGB);
                    } catch (Exception ex) {
                        LogManager.WriteLog("Error set PixelType RGB " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Requests 1-bit depth only when the source lists 1 among its values. In TWAIN the allowed
        /// bit depths depend on the current pixel type, so the list read here reflects what
        /// set_gray just chose. Errors go to the console, not the log.
        /// </summary>
        private static void set_bitDepth(Twain32 engine) {
            bool one_bit_supported = false;
            try {
                var enums = engine.Capabilities.BitDepth.Get();
                for (int i = 0; i < enums.Count; i++) {
                    if (enums[i].ToString().Equals("1")) one_bit_supported = true;
                }
                if (one_bit_supported) {
                    engine.Capabilities.BitDepth.Set(1);
                }
            } catch (Exception ex) {
                System.Console.WriteLine(DateTime.Now.ToString() + " error set BitDepth " + ex.Message);
            }
        }

        private static void set_file_mode(Twain32 engine) {
            try {
                // File transfer makes the source write each image straight to a file instead of
                // handing it over in memory.
                engine.Capabilities.XferMech.Set(TwSX.File);
            } catch (Exception ex) {
                System.Console.WriteLine("Error set XferMech TwSX.File " + ex.Message);
            }
        }

        private static void set_file_type(Twain32 engine) {
            try {
                // Failures are ignored, so a source without BMP support keeps its own default
                // format.
                engine.Capabilities.ImageFileFormat.Set(TwFF.Bmp);
            } catch (Exception ex) {
            }
        }

        private static void set_removeBorder(Twain32 engine) {
            try {
                // The cast throws when the source returns anything other than an enumeration; that
                // lands in the catch and leaves the capability unset.
                var enums = (Twain32.Enumeration)engine.GetCap(RemoveBorderCap);
                bool remove_border_supported = false;
                for (int i = 0; i < enums.Count; i++) {
                    if (enums[i].ToString().Equals("1")) {
                        remove_border_supported = true;
                        break;
                    }
                }
                if (remove_border_supported) {
                    engine.SetCap(RemoveBorderCap, 1);
                }
            } catch (Exception ex) {
                System.Console.WriteLine(DateTime.Now.ToString() + " error set bRemoveBorder " + ex.Message);
            }
        }
    }
}
