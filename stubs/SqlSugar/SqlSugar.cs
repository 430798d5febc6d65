/*
 * A small stand-in for the SqlSugar ORM, working on SQLite through Microsoft.Data.Sqlite. It holds only
 * what QUANONEX.Scanner's biz_db and SqlSugarHelper call. Each call opens and closes its own connection.
 * Queries read the table's rows and filter them with the compiled predicate; a != on a column that is
 * NULL is false, as in SQL. Values go into the SQL it writes as parameters.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar
{
    public enum DbType { Sqlite }

    public enum InitKeyType { Attribute }

    public class ConnectionConfig
    {
        public string ConnectionString { get; set; }
        public DbType DbType { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTable : Attribute
    {
        internal readonly string name;

        public SugarTable(string tableName)
        {
            name = tableName;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumn : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
    }

    public class SqlSugarClient : IDisposable
    {
        readonly string conn_str;

        /// <summary>
        /// Only ConnectionString is read from the config. SqlSugar itself picks its provider by
        /// DbType and keeps one connection open when IsAutoCloseConnection is false.
        /// </summary>
        public SqlSugarClient(ConnectionConfig config)
        {
            SQLitePCL.Batteries_V2.Init();
            conn_str = config.ConnectionString;
            Ado = new SugarAdo(this);
        }

        public SugarAdo Ado { get; }

        // 插入一行，并把数据库分配的自增值写回实体的自增属性
        public SugarInsert Insertable<T>(T entity) where T : class, new()
        {
            // Every public readable and writable property becomes a column here, since this
            // SugarColumn has no IsIgnore, which SqlSugar uses to leave a property out.
            var cols = columns_of(typeof(T)).Where(p => !has_flag(p, a => a.IsIdentity)).ToArray();
            var identity = columns_of(typeof(T)).FirstOrDefault(p => has_flag(p, a => a.IsIdentity));
            string sql = string.Format("insert into {0} ({1}) values ({2}); select last_insert_rowid();", table_of(typeof(T)),
                string.Join(",", cols.Select(p => p.Name)), string.Join(",", cols.Select((p, i) => "@p" + i)));
            return new SugarInsert(() =>
            {
                object id = run(sql, cols.Select(p => p.GetValue(entity)).ToArray(), cmd => cmd.ExecuteScalar());
                identity?.SetValue(entity, to_type(id, identity.PropertyType));
                return true;
            });
        }

        public SugarQuery<T> Queryable<T>() where T : class, new()
        {
            return new SugarQuery<T>(this, x => true);
        }

        // 找出符合条件的行，再按主键逐行删除
        public SugarCommand Deleteable<T>(Expression<Func<T, bool>> pred) where T : class, new()
        {
            var key = key_of(typeof(T));
            string sql = "delete from " + table_of(typeof(T)) + " where " + key.Name + "=@p0";
            return new SugarCommand(() => Queryable<T>().Where(pred).ToList().Sum(row => exec(sql, key.GetValue(row))));
        }

        // 按主键写回该行的所有列
        public SugarCommand Updateable<T>(T entity) where T : class, new()
        {
            var key = key_of(typeof(T));
            var cols = columns_of(typeof(T)).Where(p => p != key).ToArray();
            string sql = string.Format("update {0} set {1} where {2}=@p{3}", table_of(typeof(T)),
                string.Join(",", cols.Select((p, i) => p.Name + "=@p" + i)), key.Name, cols.Length);
            return new SugarCommand(() => exec(sql, cols.Select(p => p.GetValue(entity)).Concat(new[] { key.GetValue(entity) }).ToArray()));
        }

        // 连接在每次调用后即关闭，这里没有要释放的
        public void Dispose()
        {
        }

        // 每次调用各自打开连接，参数依次名为 @p0、@p1…
        internal R run<R>(string sql, object[] args, Func<SqliteCommand, R> how)
        {
            using (var conn = new SqliteConnection(conn_str))
            using (var cmd = conn.CreateCommand())
            {
                conn.Open();
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
                }
                return how(cmd);
            }
        }

        internal int exec(string sql, params object[] args)
        {
            return run(sql, args, cmd => cmd.ExecuteNonQuery());
        }

        // 按列名把结果映射到 T 的同名属性，没有同名属性的列（如 "1"）忽略
        internal List<T> query<T>(string sql) where T : new()
        {
            return run(sql, new object[0], cmd =>
            {
                var list = new List<T>();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            var p = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            if (p != null && p.CanWrite && !reader.IsDBNull(i))
                            {
                                p.SetValue(row, to_type(reader.GetValue(i), p.PropertyType));
                            }
                        }
                        list.Add(row);
                    }
                }
                return list;
            });
        }

        internal static object to_type(object value, Type type)
        {
            return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        internal static string table_of(Type type)
        {
            return type.GetCustomAttribute<SugarTable>()?.name ?? type.Name;
        }

        internal static PropertyInfo[] columns_of(Type type)
        {
            return type.GetProperties().Where(p => p.CanRead && p.CanWrite).ToArray();
        }

        internal static bool has_flag(PropertyInfo p, Func<SugarColumn, bool> flag)
        {
            var attr = p.GetCustomAttribute<SugarColumn>();
            return attr != null && flag(attr);
        }

        internal static PropertyInfo key_of(Type type)
        {
            return columns_of(type).First(p => has_flag(p, a => a.IsPrimaryKey));
        }
    }

    public class SugarAdo
    {
        readonly SqlSugarClient db;

        internal SugarAdo(SqlSugarClient db)
        {
            this.db = db;
        }

        public int ExecuteCommand(string sql)
        {
            return db.exec(sql);
        }

        public List<T> SqlQuery<T>(string sql) where T : new()
        {
            return db.query<T>(sql);
        }
    }

    public class SugarInsert
    {
        readonly Func<bool> action;

        internal SugarInsert(Func<bool> action)
        {
            this.action = action;
        }

        public bool ExecuteCommandIdentityIntoEntity()
        {
            return action();
        }
    }

    public class SugarCommand
    {
        readonly Func<int> action;

        internal SugarCommand(Func<int> action)
        {
            this.action = action;
        }

        public int ExecuteCommand()
        {
            return action();
        }
    }

    public class SugarQuery<T> where T : class, new()
    {
        readonly SqlSugarClient db;
        readonly Func<T, bool> filter;

        internal SugarQuery(SqlSugarClient db, Func<T, bool> filter)
        {
            this.db = db;
            this.filter = filter;
        }

        public SugarQuery<T> Where(Expression<Func<T, bool>> pred)
        {
            var more = sql_null.compile(pred);
            return new SugarQuery<T>(db, x => filter(x) && more(x));
        }

        public List<T> ToList()
        {
            // SqlSugar puts the Where into the SQL; this stub reads the whole table and filters it
            // in memory.
            return db.query<T>("select * from " + SqlSugarClient.table_of(typeof(T))).Where(filter).ToList();
        }

        public int Count(Expression<Func<T, bool>> pred)
        {
            // SqlSugar runs a select count; here the rows are loaded and counted.
            return Where(pred).ToList().Count;
        }

        public T First(Expression<Func<T, bool>> pred)
        {
            return Where(pred).ToList().FirstOrDefault();
        }

        // pageIndex 从 1 开始
        public List<T> ToPageList(int pageIndex, int pageSize)
        {
            // The paging is done in memory here, not with SQL limit and offset as SqlSugar does.
            return ToList().Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }
    }

    // 把 a != b 改写成 (列 != null) && a != b，使 NULL 列像 SQL 的 <> 一样不匹配
    class sql_null : ExpressionVisitor
    {
        internal static Func<T, bool> compile<T>(Expression<Func<T, bool>> pred)
        {
            return ((Expression<Func<T, bool>>)new sql_null().Visit(pred)).Compile();
        }

        protected override Expression VisitBinary(BinaryExpression node)
        {
            var result = base.VisitBinary(node);
            if (node.NodeType != ExpressionType.NotEqual)
            {
                return result;
            }
            foreach (var side in new[] { node.Left, node.Right })
            {
                var m = (side as UnaryExpression)?.Operand as MemberExpression ?? side as MemberExpression;
                if (m?.Expression is ParameterExpression && (!m.Type.IsValueType || Nullable.GetUnderlyingType(m.Type) != null))
                {
                    result = Expression.AndAlso(Expression.NotEqual(m, Expression.Constant(null, m.Type)), result);
                }
            }
            return result;
        }
    }
}
