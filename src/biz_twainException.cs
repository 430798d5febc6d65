/*
 * Turns a TWAIN scanner exception into a readable Chinese message for the user.
 * get_TwainException_msg checks the exception's condition code against a fixed set of codes. Each
 * known code maps to a message that ends with the code name in brackets.
 */
using System;
using QUANONEX.Scanner.Common;
using Saraff.Twain;
using QUANONEX.Scanner.Database;
using Newtonsoft.Json;
using QUANONEX.Scanner.Biz.Socket;
namespace QUANONEX.Scanner.Biz
{
    public class biz_twainException
    {
        public static string get_TwainException_msg(TwainException te)
        {
            string msg = "";
            // Each message ends with the code name, so the user text still shows which condition
            // was hit; for example, PaperJam gives a paper-jam message tagged [PaperJam].
            if (te.ConditionCode.Equals(TwCC.Bummer))
            {
                msg = "扫描仪出现未知错误[Bummer]";
            }
            else if (te.ConditionCode.Equals(TwCC.LowMemory))
            {
                msg = "扫描仪内存不足[LowMemory]";
            }
            else if (te.ConditionCode.Equals(TwCC.NoDS))
            {
                msg = "扫描仪不在线，未找到设备[NoDS]";
            }
            else if (te.ConditionCode.Equals(TwCC.MaxConnections))
            {
                msg = "扫描仪连接满了，请关闭其他扫描应用[MaxConnections]";
            }
            else if (te.ConditionCode.Equals(TwCC.OperationError))
            {
                msg = "无纸，卡纸或扫描仪操作错误[OperationError]";
            }
            else if (te.ConditionCode.Equals(TwCC.BadCap))
            {
                msg = "扫描仪属性不支持[BadCap]";
            }
            else if (te.ConditionCode.Equals(TwCC.BadProtocol))
            {
                msg = "驱动错误[BadProtocol]";
            }
            else if (te.ConditionCode.Equals(TwCC.SeqError))
            {
                msg = "驱动错误[SeqError]";
            }
            else if (te.ConditionCode.Equals(TwCC.PaperJam))
            {
                msg = "扫描仪卡纸[PaperJam]";
            }
            else
            {
                // Codes not listed here fall back to the exception's own message, so the caller
                // always gets some text.
                msg = te.Message;
            }

            return msg;
        }
    }
}
