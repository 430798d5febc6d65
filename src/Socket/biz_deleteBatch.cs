/*
 * Deletes one batch of a subject. Each database record of the batch has its image file moved from
 * a "ready" or "complete" folder into a matching "delete" folder. The batch's database rows are
 * removed only when every move succeeds. The reply always goes back to the requesting connection,
 * with the number of pictures moved and rows deleted, or with code 500 and the exception message.
 */
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Database;
using QUANONEX.Scanner.Socket;
using System;
using System.IO;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_deleteBatch
    {
        public static void Work(IntPtr connId, cmd_deleteBatch data)
        {
            response_deleteBatch resData = new response_deleteBatch
            {
                subjectCode = data.subjectCode,
                batchNumber = data.batchNumber,
                msg = "ok"
            };
            // The records are read once, before any move, and the same list gives the deleted-row
            // count afterwards. A batch with no records therefore still calls deleteBatch and
            // reports 0 and 0.
            var count_res = new biz_db().get_by_subjectCode_batchNumber(data.subjectCode, data.batchNumber);

            try
            {
                var state_all_data = true;
                foreach (var record in count_res)
                {
                    var new_name = Path.GetFileName(record.fi_full_name);
                    var new_path = Path.GetDirectoryName(record.fi_full_name);
                    // Every "ready" or "complete" anywhere in the directory path is replaced, not
                    // only the last folder; for example D:\data\ready\b1 becomes
                    // D:\data\delete\b1.
                    new_path = new_path.Replace("ready", "delete");
                    new_path = new_path.Replace("complete", "delete");
                    new_name = Path.Combine(new_path, new_name);
                    try
                    {
                        if (!Directory.Exists(new_path))
                        {
                            Directory.CreateDirectory(new_path);
                        }
                        // An existing file of the same name in the delete folder is overwritten,
                        // because File.Move fails when the target exists; it is kept when the
                        // record's own file is gone, as after an earlier run moved it there.
                        if (File.Exists(new_name) && File.Exists(record.fi_full_name))
                        {
                            File.Delete(new_name);
                        }

                        if (File.Exists(record.fi_full_name))
                        {
                            File.Move(record.fi_full_name, new_name);
                            resData.picture_moved_number++;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The first failing file stops the loop and skips the database delete.
                        // Files moved before it stay in the delete folder while their rows remain.
                        state_all_data = false;
                        LogManager.WriteLog(ex.Message);
                        resData.code = 500;
                        resData.msg = ex.Message;
                        break;
                    }
                }
                if (state_all_data)
                {
                    new biz_db().deleteBatch(data.subjectCode, data.batchNumber);
                    resData.database_delete_number = count_res.Count;
                }
            }
            catch (Exception ex)
            {
                resData.code = 500;
                resData.msg = ex.Message;
            }

            SocketServerManager.Send_Single(connId, resData.ToJson());
        }
    }
}
