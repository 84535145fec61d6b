/*
 * Opens one database connection per instance, chosen by the NEWPMSEntities connection string and
 * its provider, and keeps it open until Dispose. Query runs SQL with positional parameters and
 * buffers the whole result into a DataTable. Each of the four entity-set properties calls Load,
 * which reads an entire dbo table through Query and copies each column into the same-named
 * property of a new object. Every read of such a property queries the whole table again, and LINQ
 * applied afterwards runs in memory rather than in the database. The remaining classes are plain
 * row shapes; mainfunc fills cSYS_PROCDAT and cPOS_NM_STORE by hand.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace dblib {
    // 資料模型 (原為 Entity Framework 產生)：以 ADO.NET 讀取連線字串 NEWPMSEntities 的資料庫
    public class NEWPMSEntities : IDisposable {
        private DbConnection conn;

        public NEWPMSEntities() {
            // If no entry with this name exists, cs is null and the next line throws
            // NullReferenceException.
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings["NEWPMSEntities"];
            conn = DbProviderFactories.GetFactory(cs.ProviderName).CreateConnection();
            conn.ConnectionString = cs.ConnectionString;
            // The connection stays open for every later Query until Dispose, so each instance must
            // be disposed; mainfunc wraps each one in using.
            conn.Open();
        }

        public IQueryable<LINE_clientdoc_d> LINE_clientdoc_d { get { return Load<LINE_clientdoc_d>(); } }
        public IQueryable<SYS_userdat> SYS_userdat { get { return Load<SYS_userdat>(); } }
        public IQueryable<LineNotify> LineNotify { get { return Load<LineNotify>(); } }
        public IQueryable<HQ_Repair> HQ_Repair { get { return Load<HQ_Repair>(); } }

        //執行查詢，參數依序為 @p0, @p1 ...
        public DataTable Query(string sql, params object[] values) {
            using (DbCommand cmd = conn.CreateCommand()) {
                cmd.CommandText = sql;
                // Calling Query(sql) with no extra arguments gives an empty array, so no
                // parameters are added.
                for (Int32 i = 0; i < values.Length; i++) {
                    DbParameter p = cmd.CreateParameter();
                    // Placeholders are bound by position: Query(sql, "A01", null) binds @p0 =
                    // "A01" and @p1 = DBNull, so the SQL must name them @p0, @p1 in argument
                    // order.
                    p.ParameterName = "@p" + i;
                    // null becomes DBNull.Value because an ADO.NET parameter whose Value is null
                    // counts as having no value at all.
                    p.Value = values[i] ?? DBNull.Value;
                    cmd.Parameters.Add(p);
                }
                DataTable dt = new DataTable();
                using (DbDataReader dr = cmd.ExecuteReader()) {
                    // DataTable.Load reads every row before the reader closes, so the returned
                    // table stays usable after the command is disposed.
                    dt.Load(dr);
                }
                return dt;
            }
        }

        //整個資料表讀成實體，欄位對應同名屬性
        private IQueryable<T> Load<T>() where T : new() {
            List<T> list = new List<T>();
            // The table name is the entity class name, so LINE_clientdoc_d reads
            // dbo.LINE_clientdoc_d.
            foreach (DataRow dr in Query("select * from dbo." + typeof(T).Name).Rows) {
                T item = new T();
                foreach (var p in typeof(T).GetProperties()) {
                    // Every public property needs a column of the same name; DataRow's indexer
                    // throws ArgumentException for a missing column.
                    object v = dr[p.Name];
                    // Nullable properties convert to their underlying type: a smallint 3 for
                    // USER_PREM goes through Convert.ChangeType(v, typeof(short)). DBNull columns
                    // are skipped, so the property keeps its default, which is null here.
                    if (v != DBNull.Value) p.SetValue(item, Convert.ChangeType(v, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
                }
                list.Add(item);
            }
            // AsQueryable over a List means any later Where or OrderBy runs as LINQ to Objects on
            // rows already loaded.
            return list.AsQueryable();
        }

        public void Dispose() {
            // Disposing the connection also closes it; Query fails on an instance after this.
            conn.Dispose();
        }
    }

    /// <summary>
    /// Property names must equal the column names of the table, because Load maps columns by name.
    /// </summary>
    public class LINE_clientdoc_d {
        public string MsgId { get; set; }
        public string Client_ID { get; set; }
        public string PROC_NAME { get; set; }
        public string PROC_TEXT { get; set; }
        public string PROC_GROUP { get; set; }
        public string CREATE_ID { get; set; }
        /// <summary>
        /// Nullable so that a DBNull CREATE_DT reads as null; a plain DateTime would be left at
        /// DateTime.MinValue.
        /// </summary>
        public Nullable<DateTime> CREATE_DT { get; set; }
    }

    public class SYS_userdat {
        public string MsgId { get; set; }
        public string USER_ID { get; set; }
        public string USER_PASSWD { get; set; }
        public string USER_NAME { get; set; }
        public string USER_DEPT { get; set; }
        public string USER_MEMO { get; set; }
        public Nullable<short> USER_PREM { get; set; }
        public string CREATE_ID { get; set; }
        public Nullable<DateTime> CREATE_DT { get; set; }
        public string NO_STORE { get; set; }
        public string CANCEL { get; set; }
        public string TEL1 { get; set; }
        public string TEL2 { get; set; }
        public string EMAIL { get; set; }
        public string IMG { get; set; }
        public string Client_ID { get; set; }
    }

    public class LineNotify {
        public string access_token { get; set; }
        public string authorize_code { get; set; }
        public string Client_ID { get; set; }
        public string CREATE_ID { get; set; }
        public Nullable<DateTime> CREATE_DT { get; set; }
    }

    public class HQ_Repair {
        public string MsgId { get; set; }
        public string RP_UID { get; set; }
        public string NO_STORE { get; set; }
        public string RP_TYPE { get; set; }
        public string RP_STATUS { get; set; }
        public string RP_CONTENT { get; set; }
        public string RP_DESC { get; set; }
        public string RP_FACTORY { get; set; }
        public Nullable<DateTime> RP_EXPIRY { get; set; }
        public string FILES { get; set; }
        public string CREATE_ID { get; set; }
        public Nullable<DateTime> CREATE_DT { get; set; }
    }

    /// <summary>
    /// Not loaded by Load; mainfunc.GetProcText sets PROC_NAME and fills PROC_TEXT from
    /// dbo.SYS_procdat.
    /// </summary>
    public class cSYS_PROCDAT {
        public string PROC_NAME { get; set; }
        public string PROC_TEXT { get; set; }
    }

    /// <summary>
    /// mainfunc.GetPOS_NM_STORE uses NO_STORE to fill NM_STORE, and leaves MsgId and KEY_TEXT as
    /// they were.
    /// </summary>
    public class cPOS_NM_STORE {
        public string MsgId { get; set; }
        public string NO_STORE { get; set; }
        public string NM_STORE { get; set; }
        public string KEY_TEXT { get; set; }
    }
}
