/*
 * Declares an empty public class in the Biz namespace, without members.
 */
using QUANONEX.Scanner.Common;
using QUANONEX.Scanner.Database;

namespace QUANONEX.Scanner.Biz
{
    public class biz_db_base
    {
    }
}
