/*
 * Declares an empty public class in the Biz namespace, without members.
 */
using Dynamsoft.Twain;
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Database;
using NTwain.Data;

namespace QUANONEX.Scanner.Biz
{
    public class biz_db_base
    {
    }
}
