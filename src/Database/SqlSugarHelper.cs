/*
 * Opens the program's local SQLite database, scanner.db beside the program, and gives the file
 * table tb_file_info when it has none.
 */
using SqlSugar;
using System;
using System.IO;

namespace QUANONEX.Scanner.Database
{
    public class SqlSugarHelper
    {
        /// <summary>
        /// The database file is in the program's base directory, the same folder that holds the Log
        /// folder.
        /// </summary>
        public static readonly string db_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scanner.db");

        /// <summary>
        /// Because of "if not exists", running this again does nothing once the table is present.
        /// It also never adds columns to a table that already exists.
        /// </summary>
        private const string schema = @"create table if not exists tb_file_info (
    fi_id integer primary key autoincrement,
    fi_SN integer, fi_schema integer, fi_side integer, fi_paper_size integer, fi_zipId integer,
    fi_isTest integer, fi_upload_flag integer, fi_size integer,
    fi_name text, fi_full_name text, fi_ext text, fi_createTime text, fi_accountId text,
    fi_examId text, fi_examPaperId text, fi_batchSeq text, fi_token text, fi_server_url text,
    fi_subjectCode text)";

        /// <summary>
        /// Each call builds a new client and runs the schema statement on it, so every caller has
        /// the table without a separate setup step.
        /// </summary>
        public static SqlSugarClient GetClient()
        {
            // InitKeyType.Attribute makes SqlSugar take primary key and identity from the
            // SugarColumn attributes, as on tb_file_info.fi_id.
            SqlSugarClient db = new SqlSugarClient(new ConnectionConfig
            {
                ConnectionString = "Data Source=" + db_path,
                DbType = DbType.Sqlite,
                IsAutoCloseConnection = true,
                InitKeyType = InitKeyType.Attribute
            });
            db.Ado.ExecuteCommand(schema);
            return db;
        }
    }
}
