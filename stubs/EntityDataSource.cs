// EntityDataSource (System.Web.Entity) 的替身：Mono 沒有它，也取不到 Entity Framework 的 MariaDB 提供者。
// 以 ADO.NET 對資料表 EntitySetName 做查詢、新增、修改、刪除；Where / OrderBy 接受頁面寫的 Entity SQL
// (it.F = 'v' and it.D >= datetime'yyyy-MM-dd HH:mm:ss')。
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Web.UI.WebControls {
    public class EntityDataSource : DataSourceControl {
        private EntityDataSourceView view;
        private string where;

        public string ConnectionString { get; set; }        // name=NEWPMSEntities
        /// <summary>
        /// Ignored in this stub, unlike the real EntityDataSource, which uses it to find the entity
        /// container; here the table is always dbo plus EntitySetName.
        /// </summary>
        public string DefaultContainerName { get; set; }
        public string EntitySetName { get; set; }
        public string OrderBy { get; set; }
        public bool EnableInsert { get; set; }
        public bool EnableUpdate { get; set; }
        public bool EnableDelete { get; set; }

        public string Where {
            get { return where; }
            set {
                if (where == value) return;
                where = value;
                RaiseDataSourceChangedEvent(EventArgs.Empty);
            }
        }

        protected override DataSourceView GetView(string viewName) {
            return view ?? (view = new EntityDataSourceView(this));
        }

        protected override ICollection GetViewNames() {
            return new[] { "DefaultView" };
        }

        //Entity SQL 轉成 SQL
        internal static string ToSql(string esql) {
            // Only strips the it. and datetime prefixes and passes the rest through as provider
            // SQL, unlike the real control, which parses Entity SQL; any other Entity SQL syntax
            // reaches the database unchanged.
            return Regex.Replace(esql, @"\bit\.|\bdatetime(?=')", "");
        }

        internal DbCommand Command(string sql, IDictionary values) {
            ConnectionStringSettings cs = ConfigurationManager.ConnectionStrings[ConnectionString.Replace("name=", "").Trim()];
            DbConnection conn = DbProviderFactories.GetFactory(cs.ProviderName).CreateConnection();
            conn.ConnectionString = cs.ConnectionString;
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (DictionaryEntry v in values) {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@" + v.Key;
                p.Value = v.Value ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            conn.Open();
            return cmd;
        }
    }

    public class EntityDataSourceView : DataSourceView {
        private EntityDataSource owner;

        public EntityDataSourceView(EntityDataSource owner) : base(owner, "DefaultView") {
            this.owner = owner;
        }

        private string Table { get { return "dbo." + owner.EntitySetName; } }

        /// <summary>
        /// The select arguments, including sort expression and paging, are ignored here, unlike the
        /// real control, which applies them when AutoSort or AutoPage is on.
        /// </summary>
        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments) {
            string sql = "select * from " + Table;
            if (!string.IsNullOrEmpty(owner.Where)) sql += " where " + EntityDataSource.ToSql(owner.Where);
            if (!string.IsNullOrEmpty(owner.OrderBy)) sql += " order by " + EntityDataSource.ToSql(owner.OrderBy);
            DataTable dt = new DataTable();
            using (DbCommand cmd = owner.Command(sql, new Hashtable()))
            using (cmd.Connection)
            using (DbDataReader dr = cmd.ExecuteReader()) {
                dt.Load(dr);
            }
            return dt.DefaultView;
        }

        protected override int ExecuteInsert(IDictionary values) {
            if (!owner.EnableInsert) throw new NotSupportedException();
            string[] cols = values.Keys.Cast<string>().ToArray();
            return Execute(string.Format("insert into {0} ({1}) values ({2})", Table, string.Join(",", cols), string.Join(",", cols.Select(c => "@" + c))), values);
        }

        protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues) {
            if (!owner.EnableUpdate) throw new NotSupportedException();
            string[] cols = values.Keys.Cast<string>().Where(c => !keys.Contains(c)).ToArray();
            Hashtable all = new Hashtable(values);
            foreach (DictionaryEntry k in keys) all[k.Key] = k.Value;
            return Execute(string.Format("update {0} set {1} where {2}", Table, string.Join(",", cols.Select(c => c + "=@" + c)), KeyWhere(keys)), all);
        }

        protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues) {
            if (!owner.EnableDelete) throw new NotSupportedException();
            return Execute(string.Format("delete from {0} where {1}", Table, KeyWhere(keys)), keys);
        }

        private static string KeyWhere(IDictionary keys) {
            return string.Join(" and ", keys.Keys.Cast<string>().Select(k => k + "=@" + k));
        }

        private int Execute(string sql, IDictionary values) {
            using (DbCommand cmd = owner.Command(sql, values))
            using (cmd.Connection) {
                int n = cmd.ExecuteNonQuery();
                OnDataSourceViewChanged(EventArgs.Empty);
                return n;
            }
        }
    }
}
