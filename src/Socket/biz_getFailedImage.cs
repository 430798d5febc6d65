/*
 * Reports, per batch, how many images of a subject get_not_upload_list2 returns. Every requested
 * batch first gets a row with zero. Each returned record then adds one to its batch's row, or
 * creates a row with 1 for a batch that was not requested. The result, or code 500 and the message
 * on any exception, is sent back to the calling connection.
 */
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Database;
using QUANONEX.Scanner.Socket;
using System;
using System.Linq;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_getFailedImage
    {
        public static void Work(IntPtr connId, cmd_getFailedImage data)
        {
            response_getFailedImage resData = new response_getFailedImage
            {
                subjectCode = data.subjectCode
            };

            try
            {
                var res = new biz_db().get_not_upload_list2(data.batchList, data.subjectCode);

                foreach (var batch in data.batchList)
                {
                    response_getFailedImage_data row = new response_getFailedImage_data
                    {
                        batchNumber = batch,
                        failedNumber = 0
                    };
                    resData.data.Add(row);
                }

                foreach (var record in res)
                {
                    // Rows are matched by exact string equality on the batch number. If batchList
                    // holds a duplicate, it yields two rows, and only the first of them is counted
                    // up.
                    var temp_data = resData.data.FirstOrDefault(x => x.batchNumber == record.fi_batchSeq);
                    if (temp_data == null)
                    {
                        response_getFailedImage_data row = new response_getFailedImage_data
                        {
                            batchNumber = record.fi_batchSeq,
                            failedNumber = 1
                        };
                        resData.data.Add(row);
                    }
                    else
                    {
                        temp_data.failedNumber++;
                    }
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
