/*
 * Replies to getScannerList with the scanner list, marking as chosen only the entry whose dsIndex
 * equals chosen_index.
 */
using QUANONEX.Scanner.Socket;
using System;

namespace QUANONEX.Scanner.Biz.Socket
{
    public class biz_getScannerList
    {
        /// <summary>
        /// 存储用户选择的扫描仪 默认是0
        /// </summary>
        public static int chosen_index=0;

        public static void Work(IntPtr connId, cmd_getScannerList data)
        {
            response_getScannerList response = new response_getScannerList();
            response.data = scanner_manager.Scanner_List;

            // Example: chosen_index 2 over dsIndex 0, 1 and 2 marks only the third entry; if no
            // entry matches, every isChoose is false.
            foreach (var item in response.data)
            {
                if (item.dsIndex == chosen_index)
                {
                    item.isChoose = true;
                }
                else
                {
                    item.isChoose = false;
                }
            }
            SocketServerManager.Send_Single(connId, response.ToJson());
        }
    }
}
