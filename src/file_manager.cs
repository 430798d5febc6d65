/*
 * Names each page the scanner delivers, then compresses, records and forwards the saved image.
 * Init copies the start-scan command into static parameters and clears the page dictionary. For
 * every page, get_file_info then assigns a serial, a running page number and a path under the data
 * directory, stores the file_info keyed by its full path and flips the side for duplex. save later
 * runs on a worker thread: it finds that entry by file name, inserts it through biz_db, starts the
 * upload and reports the sheet count or the template image through on_http_notify2.
 */
using QUANONEX.Scanner.Biz;
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Database;
using Saraff.Twain;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using QUANONEX.Scanner.Biz.Socket;
using Newtonsoft.Json;
using QUANONEX.Scanner.Socket;
using System.Diagnostics;

namespace QUANONEX.Scanner.Biz
{
    public class file_manager
    {
        /// <summary>
        /// Copy of the start-scan command for the current session. Its current_page and
        /// current_side advance as pages are named.
        /// </summary>
        private static file_batch_info current_scanner_parameter { get; set; }
        /// <summary>
        /// Keyed by the full .bmp path handed out by get_file_info2, so save_detail can find a
        /// page's data by the name the page was saved under.
        /// </summary>
        public static ConcurrentDictionary<string, file_info> dic_file_list { get; set; } //正反面双面扫描处理

        /// <summary>
        /// Receives the JSON sent to the web client. It must be assigned before pages are saved in
        /// formal or template mode, because save_detail invokes it there.
        /// </summary>
        public static del_http_notify2 on_http_notify2;

        /// <summary>
        /// Set once the scanner's own settings have been read, so they are read only for the first
        /// page after each Init.
        /// </summary>
        private static bool init_use_source_ui { get; set; }

        //初始化，每次开始扫描，都需要调用
        public static void Init(cmd_startScan2 data)
        {
            //每次扫描都得调用
            current_scanner_parameter = EntityClone.DeriveCopy<cmd_startScan2, file_batch_info>(data);

            //重新初始化list
            dic_file_list = new ConcurrentDictionary<string, file_info>();
            init_use_source_ui = false;
        }

        /// <summary>
        /// Serialises get_file_info, because naming a page reads and advances the shared page
        /// counter and side.
        /// </summary>
        private static object lockObj = new object();

        public static file_info get_file_info(Twain32 engine)
        {
            lock(lockObj)
            {
                // Must run before get_file_info2, which relies on paperSchema to decide whether
                // the side flips.
                init_when_use_source_ui(engine);
                return get_file_info2();
            }
            
        }

        public static file_info get_file_info2()
        {
            file_info result = EntityClone.DeriveCopy<file_batch_info, file_info>(current_scanner_parameter);
            if (result.current_side == 2)
            {
                // A back page borrows the serial of the front page with the highest serial in the
                // dictionary, which is the most recent front, so both sides share one SN. If no
                // front is recorded, a new timestamp is used.
                var entity = dic_file_list.FirstOrDefault(x => x.Value.SN == dic_file_list.Max(y => y.Value.SN) && x.Value.current_side == 1);
                if (entity.Value != null)
                {
                    result.SN = entity.Value.SN;
                }
                else
                {
                    result.SN = CommonOperation.GetTimeStamp();
                }
            }
            else
            {
                result.SN = CommonOperation.GetTimeStamp();
            }

            result.file_path = get_path();
            // Post-increment: with current_page 42, this page gets zipId 42 and the name
            // "000042.bmp", and the counter moves on to 43.
            result.zipId = current_scanner_parameter.current_page++;

            result.file_ext = "bmp";

            result.file_name = result.zipId.ToString().PadLeft(6, '0') + "." + result.file_ext;
            result.file_full_name = result.file_path + result.file_name;
            dic_file_list[result.file_full_name] = result;
            change_side();
            return result;
        }

        /// <summary>
        /// Incremented once per saved page. Its parity decides which page of a two-sided test scan
        /// stops early.
        /// </summary>
        public static int temp_count = 0;

        private static void init_when_use_source_ui(Twain32 engine)
        {
            // Runs only when isLocalConfig is "1", and only once per Init. The paper size and
            // duplex setting come from the scanner's current capability values, not from the start
            // command.
            if (current_scanner_parameter.isLocalConfig == "1" && !init_use_source_ui)
            {
                Twain32.Enumeration paperSize = engine.Capabilities.SupportedSizes.Get();
                Twain32.Enumeration duplexEnabled = engine.Capabilities.DuplexEnabled.Get();

                string _paperSize = paperSize[paperSize.CurrentIndex].ToString();
                string _duplexEnabled = duplexEnabled[duplexEnabled.CurrentIndex].ToString().ToLower();

                // Item1 of the mapped size goes into the session and web parameters. Item2 is
                // stored as the environment paper size and applied to the current scanner.
                var paper_number = biz_environment.get_paper_size(_paperSize);
                current_scanner_parameter.paperSize = paper_number.Item1;
                config_environment.web_parameter.paperSize = paper_number.Item1;
                config_environment.paper_size = paper_number.Item2;

                Device_Scanner curscan = scanner_manager.get_current();
                curscan.setPaperSize(config_environment.paper_size);
                // A duplex value of "true" selects paperSchema 2 and turns scan_ab on; any other
                // value selects 1.
                if (_duplexEnabled == "true")
                {
                    current_scanner_parameter.paperSchema = 2;
                    config_environment.web_parameter.paperSchema = 2;
                    config_environment.scan_ab = true;
                }
                else
                {
                    current_scanner_parameter.paperSchema = 1;
                    config_environment.web_parameter.paperSchema = 1;
                    config_environment.scan_ab = false;
                }
                init_use_source_ui = true;
            }
        }

        /// <summary>
        /// 自定义文件目录
        /// </summary>
        /// <returns></returns>
        private static string get_path()
        {
            //文件路径
            StringBuilder fi_path = new StringBuilder();
            if (current_scanner_parameter != null)
            {
                // When dataDir is set, the folder is dataDir\yyyyMMdd\subjectCode\batchNumber\,
                // built from today's date and the session's subject and batch.
                if (!string.IsNullOrEmpty(config_manager.Get("dataDir")))
                {
                    fi_path.Append(config_manager.Get("dataDir") + Path.DirectorySeparatorChar);   //自定义数据存储目录
                    fi_path.Append(DateTime.Now.ToString("yyyyMMdd") + Path.DirectorySeparatorChar);
                    fi_path.Append(current_scanner_parameter.subjectCode + Path.DirectorySeparatorChar);
                    fi_path.Append(current_scanner_parameter.batchNumber + Path.DirectorySeparatorChar);
                }
            }
            string _path = fi_path.ToString();
            string ready_path = _path + "ready" + Path.DirectorySeparatorChar;
            string complete_path = _path + "complete" + Path.DirectorySeparatorChar;

            // The ready and complete folders are created under that folder when missing. If
            // dataDir is unset or there is no session, the path stays empty, nothing is created
            // and the relative "ready" folder is returned.
            if (!string.IsNullOrEmpty(_path))
            {
                if (!Directory.Exists(_path))
                {
                    Directory.CreateDirectory(_path);
                }
                if (!Directory.Exists(ready_path))
                {
                    Directory.CreateDirectory(ready_path);
                }
                if (!Directory.Exists(complete_path))
                {
                    Directory.CreateDirectory(complete_path);
                }
            }
            return ready_path;
        }

        private static void change_side()
        {
            // Only duplex alternates between sides 1 and 2. In single-sided mode every page keeps
            // the side given at Init.
            if (current_scanner_parameter.paperSchema == 2)
            {
                if (current_scanner_parameter.current_side == 1)
                {
                    current_scanner_parameter.current_side = 2;
                }
                else
                {
                    current_scanner_parameter.current_side = 1;
                }
            }
        }

        //保存并且发送      
        public static void save(string fileName)
        {
            //存储逻辑放入到异步线程里面
            Task.Run(() =>
            {
                // The caller returns at once. Any exception from saving is only logged and never
                // reaches the caller.
                try
                {
                    save_detail(fileName);
                }
                catch (Exception ex)
                {
                    LogManager.WriteLog(ex);
                }
            });

        }

        private static void save_detail(string fileName)
        {
            // Status -1 marks a response not yet decided. _params hands this same response object
            // and the inserted row to the uploader.
            ResponseEntity<response_http_uploadImg2> log_response = new ResponseEntity<response_http_uploadImg2> { Status = -1 };
            upload_item _params = new upload_item() { entity = null, result = log_response, upload_type= upload_type_enum.normal };
            try
            {
                string dstFileName = fileName;
                if (fileName.EndsWith(".tiff"))
                {
                    // "x.tiff" becomes "x.tif", and the compressed image is written under that
                    // name.
                    dstFileName = fileName.Substring(0, fileName.Length - 1);
                    Device_Scanner.zipImage(fileName, dstFileName, true);
                }
                else if(fileName.EndsWith(".bmp"))
                {
                    // "000042.bmp" becomes "000042.jpeg", and the compressed copy is written under
                    // the new name.
                    dstFileName = fileName.Substring(0, fileName.Length - 3) + "jpeg";
                    //实际就算不压缩，如果模式是bmp也会采用jpeg的格式
                    Device_Scanner.zipImage_jpeg(fileName, dstFileName, true);
                }
                else if (fileName.EndsWith(".jpeg"))
                {
                    // A page saved directly as jpeg was registered under .bmp by get_file_info2.
                    // The lookup key is turned back into that name, while dstFileName keeps the
                    // jpeg.
                    fileName = fileName.Replace(".jpeg", ".bmp");
                }
                // Saves run on concurrent tasks, so the count is taken atomically.
                int saved_count = System.Threading.Interlocked.Increment(ref temp_count);

                // Test scans stop before any database or upload work and only open the data
                // folder.
                if (config_environment.scan_type==ScanType.Test_Panel_1_Side)
                {
                    log_response.Status = 11;
                    log_response.Message = "test scan 1";
                    Process.Start("explorer.exe", config_manager.Get("dataDir"));
                    return;
                }

                if (config_environment.scan_type== ScanType.Test_Panel_2_Sides)
                {
                    // In two-sided test mode, only odd counts (the first page of each pair) open
                    // the folder. Even counts end with no further work, because the formal and
                    // template branches sit in the else.
                    if (saved_count % 2 == 1)
                    {
                        log_response.Status = 11;
                        log_response.Message = "test scan 2";

                        Process.Start("explorer.exe", config_manager.Get("dataDir"));
                        return;
                    }
                }
                else
                {
                    //正式扫描才跑的逻辑
                    if (config_environment.scan_type2 == ScanType.Formal)
                    {
                        var file = dic_file_list.FirstOrDefault(x => x.Key == fileName).Value;
                        if (file != null)
                        {
                            //更改文件名
                            change_file(file, dstFileName);

                            // change_file runs first, so the row records the compressed name and
                            // extension. The returned entity has its id filled in before the
                            // upload starts.
                            _params.entity = new biz_db().Add(file);

                            log_response.Status = 1;
                            log_response.Message = "ok";

                            //http Upload
                            new http_manager().Upload(_params);
                        }
                        else
                        {
                            log_response.Status = 0;
                            log_response.Message = "file not found 5";
                        }

                        // Counts are pushed only after a front page, so the web client hears once
                        // per sheet, and the number is the batch's front-side total.
                        if (_params.entity != null && _params.entity.fi_side == 1)
                        {
                            int count = new biz_db().get_count_by_batchNumber(_params.entity.fi_batchSeq, _params.entity.fi_subjectCode);
                            response_scanNumber scan_response = new response_scanNumber()
                            {
                                number = count,
                                batchNumber = _params.entity.fi_batchSeq,
                                subjectCode = _params.entity.fi_subjectCode
                            };
                            on_http_notify2(JsonConvert.SerializeObject(scan_response));
                        }
                    }
                    else if (config_environment.scan_type2==ScanType.ScanTemplate)
                    {
                        response_scanTemplate scan_response = new response_scanTemplate();
                        scan_response.batchNumber = config_environment.web_parameter.batchNumber;
                        scan_response.subjectCode = config_environment.web_parameter.subjectCode;
                        // Template scans write no database row. The web client gets a URL and the
                        // path of the compressed file, with the batch and subject taken from the
                        // web parameters.
                        scan_response.url = self_http_manager.get_url(dstFileName);
                        scan_response.name = Path.GetFileName(dstFileName);
                        scan_response.full_name = dstFileName;
                        on_http_notify2(JsonConvert.SerializeObject(scan_response));
                    }
                }
            }
            catch (Exception ex)
            {
                log_response.Status = 0;
                log_response.Message = ex.Message;
                LogManager.WriteLog(ex);
            }
        }

        private static void change_file(file_info file, string dstFileName)
        {
            // Changes the dictionary's own file_info in place: "…\000042.jpeg" gives the name
            // "000042.jpeg" and the extension "jpeg".
            file.file_full_name = dstFileName;
            file.file_name = Path.GetFileName(dstFileName);
            file.file_ext = Path.GetExtension(file.file_name).Replace(".", "");
        }

        public static int get_seqNumber()
        {
            int zip_id = 1;
            if (current_scanner_parameter != null)
            {
                // Shares the counter with get_file_info2, so each call consumes a page number.
                // With no session it returns 1 and changes nothing.
                zip_id = current_scanner_parameter.current_page++;
            }
            return zip_id;
        }
    }
}
