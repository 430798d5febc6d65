/*
 * Lists the files that get_not_upload_list returns for a batch and subject. For each one it sends
 * back, on the same connection, its id, its names and an HTTP URL built by
 * self_http_manager.get_url.
 */
using System;
using System.Collections.Generic;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_loadImage
    {
        public static void Work(IntPtr connId, cmd_loadImage data)
        {
            response_loadImage response = new response_loadImage();
            response.batchNumber = data.batchNumber;
            response.subjectCode = data.subjectCode;
            try
            {
                List<Database.tb_file_info> list = new biz_db().get_not_upload_list(data.batchNumber, data.subjectCode);
                foreach (Database.tb_file_info item in list)
                {
                    response_loadImage_data row = new response_loadImage_data();
                    row.fileIndex = item.fi_id;
                    row.fileName = item.fi_name;
                    row.fileFullName = item.fi_full_name;

                    //处理成url
                    row.fileUrl = self_http_manager.get_url(row.fileFullName);
                    response.data.Add(row);
                }

            }
            catch (Exception e)
            {
                // On failure the batch and subject are still echoed and code becomes 500. Rows
                // added before the exception stay in data.
                response.code = 500;
                response.msg = e.Message;
            }

            QUANONEX.Scanner.Socket.SocketServerManager.Send_Single(connId, response.ToJson());
        }
    }
}
