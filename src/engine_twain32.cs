/*
 * Front end for scanning through the TWAIN engine held by a biz_thread. The constructor starts
 * that thread and records itself as the shared instance. load_tw_scanner_list fills
 * scanner_manager with sources, set_current opens a chosen source, and Scan checks disk, paper and
 * source before acquiring directly or through Scan_pop. Engine calls are mostly marshalled to the
 * worker thread by invoking on its handler form. The scan_state and scan_state_socket flags in
 * config_environment are shared with the event handlers and the status checks.
 */
using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Common;
using Saraff.Twain;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace QUANONEX.Scanner.Biz
{
    public class engine_twain32
    {
        /// <summary>
        /// These fields are static, so each construction replaces the worker and main window for
        /// all callers, and Engine returns the last constructed object.
        /// </summary>
        private static biz_thread worker;
        private static Form main_window;
        private static engine_twain32 current_object;
        /// <summary>
        /// The worker thread is started first, but its form and engine may not exist yet when the
        /// constructor returns. The scanner-change callback and config_manager are set up here as
        /// well.
        /// </summary>
        public engine_twain32(Form _main, ApplicationSettingsBase config, del_change_scanner _method)
        {
            worker = new biz_thread();
            worker.start();
            Socket.biz_changeScan.change_scanner = new Socket.del_change_scanner(_method);
            config_manager.Init(config);
            current_object = this;
            main_window = _main;
        }

        public static engine_twain32 Engine
        {
            get => current_object;
        }

        /// <summary>
        /// check_status_heartbeat clears this flag when it schedules the delayed reset, so each
        /// true value allows one reset.
        /// </summary>
        public static bool first_state = false;

        /// <summary>
        /// Rebuilds the scanner list on the worker thread, and Invoke waits for it. The data source
        /// and source manager are closed and the manager reopened, so SourcesCount is read fresh.
        /// Each TWAIN-2-compatible source then becomes a Device_Scanner whose properties are read
        /// from the engine. scanner_manager is cleared before the loop, so an exception leaves
        /// whatever was added so far.
        /// </summary>
        public void load_tw_scanner_list()
        {
            try
            {
                worker.frm_handler.Invoke(new Action(() =>
                {
                    try
                    {
                        worker.engine.CloseDataSource();
                        worker.engine.CloseDSM();
                        worker.engine.OpenDSM();
                        // 获取扫描仪列表
                        scanner_manager.Clear();
                        List<Device_Scanner> transList = new List<Device_Scanner>();
                        for (int index = 0; index < worker.engine.SourcesCount; index++)
                        {
                            if (worker.engine.GetIsSourceTwain2Compatible(index))
                            {
                                Device_Scanner device_scanner = new Device_Scanner(worker.engine.GetSourceProductName(index))
                                {
                                    dsIndex = index
                                };
                                biz_property_engine_to_scanner.Set(worker.engine, device_scanner);
                                transList.Add(device_scanner);
                            }
                        }
                        // These calls set the order in scanner_manager, with canon first and hp
                        // last. A source matching none of the names is not added, and apart from
                        // huago each brand adds at most one source.
                        add_scanner(transList, "canon");

                        add_scanner(transList, "panasonic");

                        add_scanner(transList, "kodak");

                        add_scanner(transList, "huago");

                        add_scanner(transList, "epson");

                        add_scanner(transList, "hp");
                    }
                    catch (Exception ex)
                    {
                        LogManager.WriteLog(ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(ex);
            }
        }

        /// <summary>
        /// Matches by substring of the lowercased deviceName. For "huago", every match is added;
        /// for any other name, only the first match in list order is added, and nothing is added
        /// when there is none.
        /// </summary>
        private void add_scanner(List<Device_Scanner> list, string name)
        {
            if (name == "huago")
            {
                foreach (Device_Scanner scanner in list)
                {
                    if (scanner.deviceName.ToLower().Contains(name))
                    {
                        scanner_manager.Add(scanner);
                    }
                }
            }
            else
            {
                Device_Scanner scanner = list.Where(x => x.deviceName.ToLower().Contains(name)).FirstOrDefault();
                if (scanner != null)
                {
                    scanner_manager.Add(scanner);
                }
            }
        }

        /// <summary>
        /// Runs a scan through biz_pop on a background task and returns at once. It kills processes
        /// via biz_dynam, sets both scan flags and closes the engine's data source on the worker
        /// thread before scanning by dsIndex. Afterwards it closes biz_pop, reports finish codes 5
        /// and 6 around reopening the source through set_current, and clears both flags.
        /// </summary>
        public void Scan_pop(Device_Scanner scanner)
        {
            LogManager.WriteLog("dd1");
            Task.Run(async () =>
            {
                try
                {
                    LogManager.WriteLog("dd");
                    biz_dynam.kill_process();
                    biz_pop biz = new biz_pop();
                    try
                    {
                        config_environment.scan_state = true;
                        config_environment.scan_state_socket = true;
                        worker.frm_handler.Invoke(new Action(() => worker.engine.CloseDataSource()));
                        biz.scan(scanner.dsIndex);
                    }
                    catch (Exception ex)
                    {
                        // A cancel is recognised only by "cancelled" in the message and reported
                        // as finish code 4; other exceptions are only logged. Both paths then
                        // continue to close and reopen.
                        if (ex.Message.Contains("cancelled"))
                        {
                            biz_scanFinishBatch.Work(4, true);
                        }
                        else
                        {
                            LogManager.WriteLog(ex);
                        }
                    }
                    biz.close();

                    biz_dynam.kill_process();

                    biz_scanFinishBatch.Work(5, true);
                    // The selection is cleared first. set_current then reselects the scanner only
                    // if its source opens.
                    scanner_manager.set_current(-1);
                    await this.set_current(scanner);

                    biz_scanFinishBatch.Work(6, true);
                    config_environment.scan_state = false;
                    config_environment.scan_state_socket = false;
                }
                catch (Exception ex)
                {
                    LogManager.WriteLog(ex);
                }
            });
        }

        /// <summary>
        /// Checks in order, returning the first result that fails. Disk status must be 200 or 510,
        /// then check_status_scan must give 200 (idle, with paper), then set_current must give 1.
        /// Only then does the scan start, and the result becomes status 1 "ok". For example, a disk
        /// status of 510 still goes on, while a paper check of 502 is returned unchanged.
        /// </summary>
        public async Task<ResponseEntity> Scan(Device_Scanner scanner)
        {
            ResponseEntity entity = new ResponseEntity();
            biz_engine_side.check_all();
            biz_dynam.kill_process();
            entity = biz_disk.check_disk_status();
            if ((entity.Status == 200) || (entity.Status == 510))
            {
                entity = await check_status_scan();
                if (entity.Status == 200)
                {
                    entity = await this.set_current(scanner);
                    if (entity.Status == 1)
                    {
                        if (!config_environment.use_source_ui)
                        {
                            biz_engine_prepare.prepare();
                            biz_property_scanner_to_engine.Set(worker.engine, scanner);
                            file_manager.temp_count = 0;
                            // Acquire runs on the worker thread, which owns the engine. Pages and
                            // completion are reported afterwards through the twain32_events
                            // handlers.
                            worker.frm_handler.Invoke(new Action(() =>
                            {
                                worker.engine.Acquire();
                            }));
                        }
                        else
                        {
                            // With use_source_ui set, Scan_pop only queues its task, so the status
                            // 1 below means the scan was started, not finished.
                            Scan_pop(scanner);
                        }

                        entity.Status = 1;
                        entity.Message = "ok";
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Opens the scanner's source only when openSourceReady is false, on a pool thread that in
        /// turn invokes onto the worker thread. The final status comes from scanner.openSourceReady
        /// after that call, which this class never assigns itself. A null scanner, or one still not
        /// ready, gives status 0 and clears the selection.
        /// </summary>
        public async Task<ResponseEntity> set_current(Device_Scanner scanner)
        {
            ResponseEntity entity = new ResponseEntity();
            biz_engine_side.check_all();
            biz_dynam.kill_process();
            try
            {
                if (scanner != null)
                {
                    if (!scanner.openSourceReady)
                    {
                        entity = await Task.Run(() =>
                         {
                             return set_current_method(scanner);
                         });
                        if (entity.Status == 1)
                        {
                            scanner_manager.set_current(scanner.dsIndex);
                        }
                    }
                    if (scanner.openSourceReady)
                    {
                        entity.Status = 1;
                        entity.Message = "ok";
                    }
                    else
                    {
                        scanner_manager.set_current(-1);
                        entity.Status = 0;
                        entity.Message = "未正常连接扫描设备";
                    }
                }
                else
                {
                    scanner_manager.set_current(-1);
                    entity.Status = 0;
                    entity.Message = "请选择扫描设备";
                }
            }
            catch (Exception ex)
            {
                scanner_manager.set_current(-1);

                // Errors whose message contains this text are not logged. Every error still gives
                // status 0 and clears the current scanner.
                if (!ex.Message.Contains("DS or DSM reported error, application shouldn't"))
                {
                    LogManager.WriteLog(ex);
                }
                entity.Status = 0;
                entity.Message = "扫描设备连接失败";
            }
            return entity;
        }

        /// <summary>
        /// Closes any open source and opens the one at scanner.dsIndex. The result is status 1 on
        /// success, or the entity's initial status if OpenDataSource returns false. An exception
        /// whose message contains "DG" or the other listed text gives -1 and is not logged; any
        /// other exception gives 0. The outer catch applies the same rules to failures of the
        /// Invoke call itself.
        /// </summary>
        private ResponseEntity set_current_method(Device_Scanner scanner)
        {
            ResponseEntity entity = new ResponseEntity();
            try
            {
                worker.frm_handler.Invoke(new Action(() =>
                {
                    try
                    {
                        worker.engine.CloseDataSource();
                        worker.engine.SourceIndex = scanner.dsIndex;
                        if (worker.engine.OpenDataSource())
                        {
                            // CAP_INDICATORS is switched off right after opening, so the source is
                            // asked not to show its progress indicators.
                            worker.engine.SetCap(TwCap.Indicators, false);
                            entity.Status = 1;
                            entity.Message = "ok";
                        }
                    }
                    catch (Exception ex)
                    {
                        scanner_manager.set_current(-1);
                        if (ex.Message.Contains("DG") || ex.Message.Contains("正在中止线程"))
                        {
                            entity.Status = -1;
                        }
                        else
                        {
                            if (!ex.Message.Contains("DS or DSM reported error, application shouldn't"))
                            {
                                LogManager.WriteLog(ex);
                            }
                            entity.Status = 0;
                            entity.Message = "扫描设备连接失败";
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                scanner_manager.set_current(-1);

                if (ex.Message.Contains("DG") || ex.Message.Contains("正在中止线程"))
                {
                    entity.Status = -1;
                }
                else
                {
                    if (!ex.Message.Contains("DS or DSM reported error, application shouldn't"))
                    {
                        LogManager.WriteLog(ex);
                    }
                    entity.Status = 0;
                    entity.Message = "扫描设备连接失败";
                }
            }
            return entity;
        }


        /// <summary>
        /// FeederLoaded can come back as an Enumeration or as a plain bool; both forms are read.
        /// Any other form counts as no paper; an exception goes on to check_status_scan.
        /// </summary>
        private bool check_paper_method()
        {
            bool res = false;
            object feeder_loaded = worker.engine.GetCap(TwCap.FeederLoaded);
            Twain32.Enumeration feeder_enumeration = feeder_loaded as Twain32.Enumeration;
            bool? feeder_flag = feeder_loaded as bool?;
            if (feeder_enumeration != null)
            {
                // The current item is cast to bool, so a non-bool item throws
                // InvalidCastException.
                if ((bool)feeder_enumeration[feeder_enumeration.CurrentIndex])
                {
                    res = true;
                }
            }
            else if (feeder_flag == true)
            {
                res = true;
            }
            return res;
        }

        /// <summary>
        /// Answers periodic status polls. It returns 201 while scan_state_socket is set, and
        /// otherwise 501 or 200 depending on whether scanner_manager holds an active scanner.
        /// Unlike check_status_scan, it never queries the engine.
        /// </summary>
        public ResponseEntity check_status_heartbeat()
        {
            ResponseEntity entity = new ResponseEntity();
            if ((config_environment.on_error == null) || !((config_environment.on_error.Status != 1) && (entity.Status != -1)) || (entity.Status == 200))
            {
                // Clients keep seeing 201 for about three seconds after scan_state drops, because
                // only the delayed task below clears scan_state_socket.
                if ((!config_environment.scan_state) && (config_environment.scan_state_socket) && (first_state))
                {
                    // One delayed task per ended scan; it leaves the flag of a scan started since.
                    first_state = false;
                    Task.Run(() =>
                    {
                        Thread.Sleep(3000);
                        if (!config_environment.scan_state)
                        {
                            config_environment.scan_state_socket = false;
                        }
                    });
                }
                if (config_environment.scan_state_socket)
                {
                    entity.Status = 201;
                    entity.Message = "扫描仪正在使用中";
                }
                else
                {
                    if (!check_online_v2())
                    {
                        entity.Status = 501;
                        entity.Message = "扫描仪未连接";
                    }
                    else
                    {
                        entity.Status = 200;
                        entity.Message = "扫描仪就绪";
                    }
                }
            }
            else
            {
                // A pending error is returned once with status 509 and then cleared, so the next
                // heartbeat reports the normal state again.
                entity.Status = 509;
                entity.Message = config_environment.on_error.Message;
                config_environment.on_error = null;
            }

            return entity;
        }

        /// <summary>
        /// Used by Scan before acquiring. It returns 201 while scan_state is set; otherwise it asks
        /// the engine for FeederLoaded and returns 502 without paper or 200 with paper. It is
        /// marked async but awaits nothing, so it completes synchronously.
        /// </summary>
        public async Task<ResponseEntity> check_status_scan()
        {
            ResponseEntity entity = new ResponseEntity();
            if (config_environment.scan_state)
            {
                entity.Status = 201;
                entity.Message = "扫描仪正在使用中";
            }
            else
            {
                try
                {
                    if (!check_paper_method())
                    {
                        entity.Status = 502;
                        entity.Message = "未检测到纸张或卡纸";
                    }
                    else
                    {
                        entity.Status = 200;
                        entity.Message = "扫描仪就绪";
                    }
                }
                catch (Exception ex)
                {
                    // An exception whose message contains this text is reported as 501; any other
                    // is reported as 509 with the exception's own message.
                    if (ex.Message.Contains("Источник данных не открыт"))
                    {
                        entity.Status = 501;
                        entity.Message = "扫描仪未连接";
                    }
                    else
                    {
                        entity.Status = 509;
                        entity.Message = ex.Message;
                    }
                }
            }
            return entity;
        }

        /// <summary>
        /// Same shape as check_status_scan, but it tests for an active scanner in scanner_manager
        /// instead of paper. It gates on scan_state, not on scan_state_socket as the heartbeat
        /// does.
        /// </summary>
        public async Task<ResponseEntity> check_status_ui()
        {
            ResponseEntity entity = new ResponseEntity();
            if (config_environment.scan_state)
            {
                entity.Status = 201;
                entity.Message = "扫描仪正在使用中";
            }
            else
            {
                try
                {
                    if (!check_online_v2())
                    {
                        entity.Status = 501;
                        entity.Message = "扫描仪未连接";
                    }
                    else
                    {
                        entity.Status = 200;
                        entity.Message = "扫描仪就绪";
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("Источник данных не открыт"))
                    {
                        entity.Status = 501;
                        entity.Message = "扫描仪未连接";
                    }
                    else
                    {
                        entity.Status = 509;
                        entity.Message = ex.Message;
                    }
                }
            }
            return entity;
        }

        /// <summary>
        /// True when at least one entry of Scanner_List has isActive equal to 1; an empty list
        /// gives false.
        /// </summary>
        public bool check_online_v2()
        {
            return scanner_manager.Scanner_List.Where(x => x.isActive == 1).Count() > 0;
        }

    }
}
