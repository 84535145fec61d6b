using System;
using System.IO;

// 測試用：直接對資料庫下 SQL，與 LINE 替身的記錄檔位置
public static class Db {
    public static string LineLog = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../run/line.log"));

    public static System.Data.DataTable Exec(string sql, params object[] values) {
        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            return db.Query(sql, values);
        }
    }
}
