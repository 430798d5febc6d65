using Saraff.Twain;
using System;

namespace QUANONEX.Scanner.Biz
{
    /// <summary>
    /// Maps TWAIN condition codes to Chinese messages for the user.
    /// </summary>
    public class biz_twainException
    {
        /// <summary>
        /// Each message keeps the code name in brackets. BadProtocol and SeqError share the
        /// driver-error text, and any other code falls back to the exception's own message.
        /// </summary>
        public static String get_TwainException_msg(TwainException te)
        {
            string str = "";

            if (te.ConditionCode.Equals(TwCC.Bummer))
            {
                str = "扫描仪出现未知错误[Bummer]";
            }
            else if (te.ConditionCode.Equals(TwCC.LowMemory))
            {
                str = "扫描仪内存不足[LowMemory]";
            }
            else if (te.ConditionCode.Equals(TwCC.NoDS))
            {
                str = "扫描仪不在线，未找到设备[NoDS]";
            }
            else if (te.ConditionCode.Equals(TwCC.MaxConnections))
            {
                str = "扫描仪连接满了，请关闭其他扫描应用[MaxConnections]";
            }
            else if (te.ConditionCode.Equals(TwCC.OperationError))
            {
                str = "无纸，卡纸或扫描仪操作错误[OperationError]";
            }
            else if (te.ConditionCode.Equals(TwCC.BadCap))
            {
                str = "扫描仪属性不支持[BadCap]";
            }
            else if (te.ConditionCode.Equals(TwCC.BadProtocol))
            {
                str = "驱动错误[BadProtocol]";
            }
            else if (te.ConditionCode.Equals(TwCC.SeqError))
            {
                str = "驱动错误[SeqError]";
            }
            else if (te.ConditionCode.Equals(TwCC.PaperJam))
            {
                str = "扫描仪卡纸[PaperJam]";
            }
            else
            {
                str = te.Message;
            }
            return str;
        }
    }
}
