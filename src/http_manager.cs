/*
 * Queues scanned sheet records and sends their image files to the web server in the background,
 * then updates the database, moves the files and notifies the front end. Callers enqueue work
 * through Upload, and one loop started by start_http_upload drains the shared static queue. A
 * normal item waits until its result is marked ready, while a reupload starts at once. Upload_1
 * builds the request with get_json, and upload_try hands the HTTP send to a worker, where
 * upload_thread tries up to three times and then calls AfterUpload. Status values carry the
 * outcome: 1 or 200 success, -1 stop quietly, -2 timeout, 0 or a server code failure.
 */
using QUANONEX.Scanner.Biz.Socket;
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Database;
using Newtonsoft.Json;
using SqlSugar;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QUANONEX.Scanner.Biz
{
    public class http_manager
    {
        /// <summary>
        /// Read from configuration when an instance is made, so a changed upload address applies
        /// only to instances created afterwards.
        /// </summary>
        private string url_upload;
        /// <summary>
        /// Static, so every instance and the drain loop share one queue; whether it is empty also
        /// decides when finish notices are sent.
        /// </summary>
        private static ConcurrentQueue<upload_item> queue = new ConcurrentQueue<upload_item>();
        private static readonly object lockObj = new object();
        /// <summary>
        /// Items taken off the queue whose upload has not ended yet; the finish notice waits for
        /// them as well as for the queue.
        /// </summary>
        private static int in_flight = 0;

        /// <summary>
        /// Set by the host: on_net_broken fires when the server name cannot be resolved,
        /// on_http_notify receives the upload_item itself, and on_http_notify2 receives JSON text for
        /// the front end.
        /// </summary>
        public static del_on_net_broken on_net_broken;
        public static del_http_notify on_http_notify;
        public static del_http_notify2 on_http_notify2;

        //存储已经传到对象存储上的文件，防止重复传，有该数值就去服务器查一遍该文件是否已经传过了。
        public static List<long> ready_list = new List<long>();

        public http_manager()
        {
            url_upload = config_environment.web_parameter.uploadUrl;
        }

        /// <summary>
        /// Tells only whether items are still waiting; items already taken off the queue may still
        /// be preparing or sending.
        /// </summary>
        public static bool check_is_queue_empty()
        {

            return queue.IsEmpty;
        }
        /// <summary>
        /// Only enqueues; nothing is sent unless start_http_upload has been called once to run the
        /// drain loop.
        /// </summary>
        public void Upload(upload_item e_q)
        {
            queue.Enqueue(e_q);
        }

        /// <summary>
        /// 启动上传任务
        /// </summary>
        public static void start_http_upload()
        {           
            // One long-running task takes items one at a time in enqueue order and polls every 100
            // ms when idle; the send itself runs later on a worker.
            Task.Run(() =>
            {
                while (true)
                {
                    if (!queue.IsEmpty)
                    {
                        upload_item eq = null;
                        queue.TryDequeue(out eq);
                        if (eq != null)
                        {
                            Interlocked.Increment(ref in_flight);

                            //在限定时间内尝试上传，超时自动结束
                            Stopwatch sw = new Stopwatch();
                            sw.Start();
                            while (true)
                            {
                                // A normal item counts as ready only once other code has set its
                                // result to Status 1; a reupload item needs no such signal and
                                // goes straight to Upload_1.
                                if ((eq.upload_type == upload_type_enum.normal && eq.result != null && eq.result.Status == 1) ||
                                    eq.upload_type == upload_type_enum.reUpload)
                                {
                                    eq.result = new http_manager().Upload_1(eq);
                                    break;
                                }
                                else
                                {                                    
                                    // While an item waits, no other queued item is handled; for
                                    // example, a result that never turns to Status 1 is polled
                                    // every 100 ms and dropped after about 10 s with Status 0 and
                                    // a save-timeout message.
                                    if (sw.ElapsedMilliseconds > 10 * 1000)
                                    {
                                        //超时
                                        eq.result = eq.result ?? new ResponseEntity<response_http_uploadImg2>();
                                        eq.result.Status = 0;
                                        eq.result.Message = "保存图片超时";
                                        sw.Stop();
                                        break;
                                    }
                                    else
                                    {
                                        Thread.Sleep(100);
                                    }
                                                                       
                                }

                            }
                            Interlocked.Decrement(ref in_flight);

                        }
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
            });


        }

        /// <summary>
        /// 解析web端返回数据
        /// </summary>
        /// <param name="eq"></param>
        private static void AfterUpload(upload_item eq)
        {
            try
            {
                // Status 1 and 200 are both treated as success.
                if (eq.result.Status == 1 || eq.result.Status==200)
                {

                    entity_server_upload json_obj = null;

                    // If the reply cannot be parsed, json_obj stays null, and each record below
                    // gets an empty url while its move and database update still go ahead.
                    try
                    {
                        //解析web端返回文件url         
                        json_obj = JsonConvert.DeserializeObject<entity_server_upload>(eq.result.Data.data_string);
                    }
                    catch (Exception ex)
                    {
                        LogManager_Lock.WriteLog(ex.Message);
                    }
                    //更新上传状态
                    var list = new biz_db().get_by_sn(eq.entity.fi_SN);

                    // Every record that shares the sheet's SN is handled, so both faces of a
                    // two-sided sheet are moved and flagged, although only one queue item
                    // triggered the send.
                    foreach (var subItem in list)
                    {
                      

                        //移动文件
                        var fn = Path.GetFileName(subItem.fi_full_name);
                        string dst_folder = Path.GetDirectoryName(subItem.fi_full_name);
                        // Every "ready" in the folder path is replaced; for example,
                        // D:\scan\ready\b1\x.jpg goes to D:\scan\complete\b1\x.jpg. The target
                        // folder must already exist for File.Move to succeed.
                        dst_folder = dst_folder.Replace("ready", "complete");

                        fn = Path.Combine(dst_folder, fn);

                        try
                        {
                            // An older file with the same name is removed first, because File.Move
                            // fails when the destination already exists.
                            if (File.Exists(fn))
                            {
                                File.Delete(fn);
                            }
                            File.Move(subItem.fi_full_name, fn);
                        }
                        catch (Exception ex)
                        {
                            // A failed move is logged and reported to the front end, but the loop
                            // continues and the record is still flagged with the target path.
                            LogManager_Lock.WriteLog(ex.Message);

                            //命名冲突，通知硬件报错
                            response_error response = new response_error(ex.Message);

                            on_http_notify2.Invoke(JsonConvert.SerializeObject(response));
                        }



                        // Flag 1 and the matched url are stored first, then the stored file name
                        // is switched to the complete-folder path.
                        string url = get_url_from_server_response(subItem, json_obj);

                        //更新数据库
                        new biz_db().update_upload_flag_by_id(subItem.fi_id, 1, url);
                        new biz_db().update_file_name(subItem.fi_id, fn);
                    }

                }
                //记录状态
                else if (eq.result.Status == -1)
                {
                    // A result of -1 ends here without touching the database or sending any
                    // notice.
                    return;
                }
                else
                {
                    // Any other status, such as -2 timeout, 0 failure or a server error code,
                    // marks every record of the sheet with flag -1; this requires fi_SN to have a
                    // value.
                    new biz_db().update_upload_flag_by_SN(eq.entity.fi_SN.Value, -1);
                }
                if (eq.upload_type == upload_type_enum.normal)
                {
                    notify_normal(eq);
                }
                else
                {
                    notify_reUpload(eq);
                }
            }
            catch (Exception ex)
            {
                // Any error while handling the result is logged, then sent to the front end as an
                // error message.
                LogManager_Lock.WriteLog(eq.result.Message);
                response_error response = new response_error(ex.Message);
                on_http_notify2.Invoke(JsonConvert.SerializeObject(response));

            }

        }

        /// <summary>
        /// 从服务器返回的字符串里，解析单个图片的url地址
        /// </summary>
        /// <param name="server_response"></param>
        /// <returns></returns>
        private static string get_url_from_server_response(tb_file_info db_entity, entity_server_upload server_response)
        {
            string ret = string.Empty;
            try
            {
                // Matches by the record's zipId between an underscore and a dot; for example,
                // zipId 42 picks the first url containing "_42.", such as ".../a_42.jpg". A null
                // reply or data list throws here and is caught, which leaves an empty url.
                var url = server_response.data.Where(x => x.Contains("_" + db_entity.fi_zipId.ToString() + ".")).FirstOrDefault();
                if (!string.IsNullOrEmpty(url))
                {
                    ret = url;
                }
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(ex.Message);
            }

            return ret;
        }
        /// <summary>
        /// 根据考试批次，获得该批次的已上传数量
        /// </summary>
        private static void notify_normal(upload_item eq)
        {
            //单张硬件通知
            qty_of_upload qty_of_upload = new biz_db().get_upload_count_by_batchNumber(eq.entity.fi_batchSeq,
                eq.entity.fi_subjectCode);

            response_uploadNumber response = new response_uploadNumber()
            {
                number = qty_of_upload.qty_success,
                batchNumber = eq.entity.fi_batchSeq
            };
            // Both handlers are called on the worker that ran the upload, not on the thread that
            // queued it.
            on_http_notify.Invoke(eq);
            on_http_notify2.Invoke(JsonConvert.SerializeObject(response));
        }

        public static void notify_scan_finish()
        {
            // Runs in its own task so the caller is not blocked; only formal scans send a finish
            // notice.
            Task.Run(() =>
            {
                if (config_environment.scan_type2 == ScanType.Formal)
                {
                    //队列空
                    while (!queue.IsEmpty || in_flight > 0)
                    {
                        // Polls every 100 ms until no item is waiting or being uploaded, then
                        // reads all counts from the database.
                        Thread.Sleep(100);
                    }

                    //最后完成了
                    response_uploadFinish entity = new response_uploadFinish();

                    try
                    {
                        entity.subjectCode = config_environment.web_parameter.subjectCode;
                        entity.batchNumber = config_environment.web_parameter.batchNumber;


                        qty_of_upload qty_of_upload = new biz_db().get_upload_count_by_batchNumber(
                            config_environment.web_parameter.batchNumber, config_environment.web_parameter.subjectCode);

                        entity.scanNumber = new biz_db().get_count_by_batchNumber(
                            config_environment.web_parameter.batchNumber, config_environment.web_parameter.subjectCode);
                        entity.uploadNumber = qty_of_upload.qty_success;
                        entity.failedNumber = qty_of_upload.qty_fail;

                    }
                    catch (Exception ex)
                    {
                        // If counting fails, the notice is still sent, with code 500 and the error
                        // text.
                        entity.code = 500;
                        entity.msg = ex.Message;
                        LogManager.WriteLog(ex.Message);
                    }
                    on_http_notify2.Invoke(JsonConvert.SerializeObject(entity));
                }
            });
        }
        /// <summary>
        /// 补传批次上传通知：0：失败 1：成功
        /// </summary>
        /// <code>
        ///单张通知
        ///    {
        ///    batchNumber：""
        ///    fileIndex：”“
        ///    subjectCode：""
        ///    uploadState:1
        ///    }
        /// 批次上传完成时通知
        ///{
        ///    batchNumber：””
        ///    failedNumber：0
        ///   number：批次补传总数
        ///   subjectCode
        ///}
        ///
        /// </code>
        private static void notify_reUpload(upload_item eq)
        {
            response_reUpload_single_finish rs_single = new response_reUpload_single_finish();
            // fileIndex lists the database ids of all records of the sheet, for example "11,12"
            // for two sides.
            rs_single.fileIndex = get_ids_whenUpload(eq.entity.fi_SN);
            rs_single.batchNumber = eq.entity.fi_batchSeq;
            rs_single.subjectCode = eq.entity.fi_subjectCode;

            if (eq.result.Status == 1 || eq.result.Status == -1 || eq.result.Status==200)
            {
                rs_single.uploadState = 1;
            }
            else
            {
                rs_single.uploadState = 0;
            }

            on_http_notify2.Invoke(JsonConvert.SerializeObject(rs_single));


            //批次上传状态通知
            if (queue.IsEmpty)
            {
                // The batch summary goes out only when this item leaves the queue empty; number
                // counts side-1 records in biz_reUpload.current_list, which gives one per sheet.
                response_reUpload_all_finish rs_all = new response_reUpload_all_finish()
                {
                    subjectCode = eq.entity.fi_subjectCode,
                    batchNumber = eq.entity.fi_batchSeq,
                    number = biz_reUpload.current_list.Count(x => x.fi_side == 1)
                };
                string ids = string.Empty;
                foreach (var item in biz_reUpload.current_list)
                {
                    ids += "," + item.fi_id.ToString();

                }
                // The leading comma is dropped, so ids 3 and 4 give "3,4"; an empty list passes ""
                // to get_not_upload_status.
                if (ids.Length > 0)
                {
                    ids = ids.Substring(1);
                }

                rs_all.failedNumber = new biz_db().get_not_upload_status(ids);

                // on_http_notify gets the last item, and on_http_notify2 gets the batch summary
                // JSON.
                on_http_notify.Invoke(eq);
                on_http_notify2.Invoke(JsonConvert.SerializeObject(rs_all));
            }

        }
        /// <summary>
        /// Returns the result that the drain loop stores back into the item. A -1 from get_json
        /// returns at once, so no send, database update or notice follows.
        /// </summary>
        private ResponseEntity<response_http_uploadImg2> Upload_1(upload_item eq)
        {
            if (eq.entity != null)
            {
                //本次上传不用查数据库，直接上传
                if (eq.upload_type == upload_type_enum.normal && eq.result.Status == 1)
                {
                    try
                    {
                        Tuple<ResponseEntity<response_http_uploadImg2>, List<string>> tuple_json = get_json(eq.entity);
                        eq.result = tuple_json.Item1;
                        if (eq.result.Status == 1)
                        {
                            //http分片上传防重复上传
                            if (!ready_list.Exists(x => x == eq.entity.fi_SN.Value))
                            {
                                // The SN is recorded the first time its sheet is sent, so the
                                // second queue item of a two-sided sheet, which loads the same two
                                // records, does not send the same files again.
                                ready_list.Add(eq.entity.fi_SN.Value);
                                eq.result = upload_try(eq, eq.result.Message, tuple_json.Item2);
                            }

                        }
                        else if (eq.result.Status == -1)
                        {
                            return eq.result;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions, including a schema mismatch thrown while building the form
                        // fields, mark the item Status 0 with the message; normal uploads send no
                        // error notice here.
                        eq.result.Status = 0;
                        eq.result.Message = ex.Message;
                    }

                }
                else if (eq.upload_type == upload_type_enum.reUpload)
                {
                    try
                    {
                        var tuple_json = get_json(eq.entity);
                        eq.result = tuple_json.Item1;
                        if (eq.result.Status == 1)
                        {
                            eq.result = upload_try(eq, eq.result.Message, tuple_json.Item2);

                        }
                        else if (eq.result.Status == -1)
                        {
                            return eq.result;
                        }
                        else
                        {
                            // For a reupload, a get_json failure such as missing files is reported
                            // to the front end as an error with code 500, the batch and the
                            // subject.
                            response_reUpload_error error = new response_reUpload_error()
                            {
                                batchNumber = eq.entity.fi_batchSeq,
                                subjectCode = eq.entity.fi_subjectCode,
                                code = 500,
                                msg = eq.result.Message
                            };
                            on_http_notify2.Invoke(JsonConvert.SerializeObject(error));
                        }

                    }
                    catch (Exception ex)
                    {
                        eq.result.Status = 0;
                        eq.result.Message = ex.Message;
                        LogManager.WriteLog(ex.Message);
                    }
                }

            }
            return eq.result;
        }

        /// <summary>
        /// Joins the zipIds of all records that share the SN; for example, zipIds 7 and 8 give
        /// "7,8". It needs at least one record, and it throws when the first record's schema
        /// differs from the record count, such as schema 2 with one record.
        /// </summary>
        private string get_seqNumbers_whenUpload(long? sn)
        {
            string ret = "";
            var list = new biz_db().get_by_sn(sn);
            var fi_schema = list[0].fi_schema;
            if (fi_schema != list.Count)
            {
                throw new Exception("Paper Schema does not match Paper Count");
            }
            else
            {
                //===读取试卷张数，根据试卷张数确定编号
                foreach (var item in list)
                {
                    ret += "," + item.fi_zipId;

                }
            }
            if (ret.Length > 0)
            {
                ret = ret.Substring(1);
            }

            return ret;
        }
        /// <summary>
        /// Same join as above but over fi_id, with no schema check; no records give "".
        /// </summary>
        private static string get_ids_whenUpload(long? sn)
        {
            string ret = "";
            var list = new biz_db().get_by_sn(sn);
            foreach (var item in list)
            {
                ret += "," + item.fi_id.ToString();

            }
            if (ret.Length > 0)
            {
                ret = ret.Substring(1);
            }

            return ret;
        }

        private ResponseEntity<response_http_uploadImg2> upload_try(upload_item eq, string json, List<string> file_list)
        {
            ResponseEntity<response_http_uploadImg2> result = new ResponseEntity<response_http_uploadImg2>();

            request_http_uploadImg request_json = JsonConvert.DeserializeObject<request_http_uploadImg>(json);

            NameValueCollection param_list = new NameValueCollection();
            // The form fields are built before anything is queued, so a failing lookup here throws
            // back into Upload_1.
            param_list.Add("seqNumbers", get_seqNumbers_whenUpload(eq.entity.fi_SN));
            param_list.Add("paperSchema", eq.entity.fi_schema.ToString());
            param_list.Add("seqNumber", eq.entity.fi_zipId.ToString());
            param_list.Add("schema", eq.entity.fi_schema.ToString());
            param_list.Add("jsonParam", config_environment.web_parameter.jsonParam);

            //asynch
            Interlocked.Increment(ref in_flight);
            ThreadPool_manager.EnqueueTask(() =>
            {
                upload_thread(eq, param_list, file_list);
                Interlocked.Decrement(ref in_flight);
            });

            //将任务交给线程池，直接返回成功，发送任务由线程池完成
            result.Status = 1;
            result.Message = "ok";
            return result;
        }

        /// <summary>
        /// Makes up to three attempts with 100 ms between failures; for example, a timeout followed
        /// by a success stops after the second attempt. Only the last attempt's result reaches
        /// AfterUpload.
        /// </summary>
        private void upload_thread(upload_item eq, NameValueCollection param_list, List<string> file_list)
        {
            try
            {
                //main loop
                int try_count = 0;

                Stopwatch sw = new Stopwatch();
                while (try_count < 3)
                {
                    try_count++;
                    sw.Restart();
                    eq.result = upload_try2(param_list, file_list);
                    sw.Stop();

                    // Every attempt is logged, whether it succeeds or not.
                    write_operation_log(try_count, sw, file_list, eq.result);

                    if (eq.result.Status == 1)
                    {
                        break;
                    }

                    Thread.Sleep(100);
                }


                //write database                
                AfterUpload(eq);
            }
            catch (Exception ex)
            {
                LogManager_Lock.WriteLog(ex);
            }
        }
        /// <summary>
        /// 记录每一次上传时长，
        /// 服务器返回状态
        /// 上传文件列表
        /// </summary>
        /// <param name="try_count"></param>
        /// <param name="sw"></param>
        /// <param name="result"></param>
        /// <param name="file_list"></param>
        private void write_operation_log(int try_count, Stopwatch sw, List<string> file_list, ResponseEntity<response_http_uploadImg2> result)
        {
            // Builds one log entry with the attempt number, status, elapsed milliseconds and each
            // file path on its own line.
            StringBuilder sb = new StringBuilder();
            sb.Append("第" + try_count.ToString() + "次上传" + Environment.NewLine);
            sb.Append("服务器返回：" + result.Status.ToString() + Environment.NewLine);
            sb.Append("花费时间: " + sw.ElapsedMilliseconds.ToString() + "ms" + Environment.NewLine + Environment.NewLine);
            sb.Append("文件列表：" + Environment.NewLine);
            foreach (var item in file_list)
            {
                sb.Append(item + Environment.NewLine);
            }

            LogManager_Lock.WriteLog(sb.ToString());
        }


        /// <summary>
        /// 尝试上传总口
        /// 服务器返回非200的错误，直接返回消息给前端
        /// </summary>
        /// <param name="param_list"></param>
        /// <param name="file_list"></param>
        /// <returns></returns>
        private ResponseEntity<response_http_uploadImg2> upload_try2(NameValueCollection param_list, List<string> file_list)
        {
            ResponseEntity<response_http_uploadImg2> result = new ResponseEntity<response_http_uploadImg2>();
            try
            {
                // All files of the sheet go in one multipart request under the field "files",
                // together with the token and the form fields.
                string returnStr = http_helper.HttpUploadFile2(url_upload, file_list,
                    "files", "multipart/form-data",
                    config_environment.web_parameter.token, param_list);
                try
                {
                    result.Data = JsonConvert.DeserializeObject<response_http_uploadImg2>(returnStr);
                }
                catch (Exception ex)
                {
                    // A body that Newtonsoft.Json rejects with an "Unexpected character" message,
                    // such as a non-JSON reply, counts as code 200 success; other parse errors
                    // reach the outer catch.
                    if (ex.Message.StartsWith("Unexpected character"))
                    {
                        result.Data = new response_http_uploadImg2();
                        result.Data.code = 200;
                    }
                    else
                    {
                        throw ex;
                    }
                }

                // Keeps the raw reply, which AfterUpload parses again to find each file's url.
                result.Data.data_string = returnStr;
                if (result.Data.code == 200)
                {
                    result.Status = 1;
                    result.Message = "ok";
                }
                else
                {
                    // A non-200 code becomes the status itself; for example, code 500 gives Status
                    // 500 with the server's msg, which AfterUpload treats as a failure.
                    result.Status = result.Data.code;
                    result.Message = result.Data.msg;
                    LogManager_Lock.WriteLog(returnStr);
                }
            }
            catch (Exception ex)
            {
                LogManager_Lock.WriteLog(ex);
                // Errors are sorted by message text: a name-resolution failure fires
                // on_net_broken, text with the timeout words gives -2, and anything else gives 0
                // with the error text.
                if (ex.Message.Contains("未能解析此远程名称"))
                {
                    on_net_broken.Invoke();
                }
                else if (ex.Message.Contains("超时") || ex.Message.Contains("timeout"))
                {
                  
                    result.Status = -2;
                    result.Message = "http上传超时";
                }
                else
                {
                    result.Status = 0;
                    result.Message = "http上传文件失败：" + ex.Message;
                }

            }
            return result;

        }

        /// <summary>
        /// 准备上传数据
        /// </summary>
        /// <param name="entity"></param>
        /// <returns>第一个：执行结果 第二个：文件列表</returns>
        private Tuple<ResponseEntity<response_http_uploadImg2>, List<string>> get_json(tb_file_info entity)
        {
            // Item1 carries the status and, on success, the request JSON in Message; Item2 is the
            // list of file paths to send.
            ResponseEntity<response_http_uploadImg2> result = new ResponseEntity<response_http_uploadImg2>();
            List<string> res_file_list = new List<string>();

            try
            {
                var list = new List<tb_file_info>();

                // Schema 1 sends the entity alone; any other schema loads every record with the
                // same SN.
                if (entity.fi_schema == 1)
                {
                    list.Add(entity);
                }
                else
                {
                    //从数据库读取
                    list = new biz_db().get_by_sn(entity.fi_SN);



                    // For example, schema 2 with only one record found gives -1, so nothing is
                    // sent until the second face arrives and its own queue item sends both.
                    if (list.Count < 2)
                    {
                        result.Status = -1;
                        result.Message = "第1面，等待第2面再传";
                        var tuple = new Tuple<ResponseEntity<response_http_uploadImg2>, List<string>>(result, res_file_list);
                        return tuple;

                    }
                    //批次已补传？
                    if (list.Count((x => x.fi_upload_flag == 1)) == list.Count)
                    {
                        result.Status = -1;
                        result.Message = "已全部上传";
                        var tuple = new Tuple<ResponseEntity<response_http_uploadImg2>, List<string>>(result, res_file_list);
                        return tuple;
                    }
                }
                // Only one or two records are accepted; none, or three or more, give Status 0.
                if (list.Count == 1 || list.Count==2)
                {
                    // One missing file on disk fails the whole sheet with Status 0, so part of a
                    // sheet is never sent.
                    bool all_exists = true;
                    foreach (var item in list)
                    {
                        if (!File.Exists(item.fi_full_name))
                        {
                            all_exists = false;
                            break;
                        }

                    }

                    if (all_exists)
                    {
                        request_http_uploadImg request_json = new request_http_uploadImg();

                        request_json.token = config_environment.web_parameter.token;
                        request_json.fileCount = list.Count;
                        // Fields that apply to the whole sheet come from the first record;
                        // completedAmount is counted from the database by batch, zipId and the
                        // configured paper schema.
                        request_json.isTest = list[0].fi_isTest;

                        request_json.fileMetaInfo = new List<subRequest_http_uploadImg>();
                        request_json.zipId = list[0].fi_zipId;
                        request_json.examId = list[0].fi_examId;
                        request_json.examPaperId = list[0].fi_examPaperId;
                        request_json.schoolId = config_environment.web_parameter.schoolId;
                        request_json.accountId = list[0].fi_accountId.ToString();
                        request_json.completedAmount = new biz_db().get_count_by_seq(list[0].fi_batchSeq,
                            request_json.zipId,
                            config_environment.web_parameter.paperSchema
                            );
                        request_json.batchNumber = entity.fi_batchSeq;
                        // A null schema is sent as "1".
                        request_json.schema = entity.fi_schema == null ? "1" : entity.fi_schema.ToString();


                        // fileMetaInfo names and the file paths are added in the same record
                        // order, so the server can pair each name with its file.
                        foreach (var item in list)
                        {
                            subRequest_http_uploadImg subRequest_json = new subRequest_http_uploadImg();
                            subRequest_json.fileName = item.fi_name;
                            request_json.fileMetaInfo.Add(subRequest_json);

                            res_file_list.Add(item.fi_full_name);
                        }


                        result.Status = 1;
                        // The request JSON travels in Message, and upload_try reads it back from
                        // there.
                        result.Message = JsonConvert.SerializeObject(request_json);
                    }
                    else
                    {
                        result.Status = 0;
                        result.Message = "未能找到用于上传的文件";
                    }
                }
                else
                {
                    result.Status = 0;
                    result.Message = "db错误，未能找到用于上传的文件记录";
                }




            }
            catch (Exception ex)
            {
                // Any exception here, for example from the database, gives Status 0 with the error
                // text.
                LogManager.WriteLog(ex);
                result.Status = 0;
                result.Message = ex.Message;
            }

            var ret_tuple = new Tuple<ResponseEntity<response_http_uploadImg2>, List<string>>(result, res_file_list);
            return ret_tuple;

        }
    }
}
