/*
 * Shared test helpers. Exec runs parameterized SQL (@p0, @p1, …) through a new
 * dblib.NEWPMSEntities context, and Value reads the first cell of that result. Repairs resets
 * dbo.HQ_Repair to four fixed rows dated relative to today. LineSince returns only the LINE log
 * lines that an action adds.
 */
using System;
using System.IO;
using System.Linq;

// 測試用：直接對資料庫下 SQL、報修單的固定資料、LINE 替身的記錄
public static class Db {
    /// <summary>
    /// Resolves four directories above the test binaries' base directory to run/line.log, which
    /// LineSince and LibTests read.
    /// </summary>
    public static string LineLog = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../run/line.log"));

    public static System.Data.DataTable Exec(string sql, params object[] values) {
        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            return db.Query(sql, values);
        }
    }

    //本月：R1 台北 提出 已過期 有附件、R2 台北 已處理、R3 台中 處理中；上月：R4 台北
    public static void Repairs() {
        DateTime today = DateTime.Today;
        Exec("delete from dbo.HQ_Repair");
        string sql = "insert into dbo.HQ_Repair (MsgId, RP_UID, NO_STORE, RP_TYPE, RP_STATUS, RP_CONTENT, RP_FACTORY, RP_EXPIRY, FILES, CREATE_ID, CREATE_DT) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, '台北店長', @p9)";
        Exec(sql, "R1", "100000000001", "S001", "A01", "提出", "冷氣不冷", "大同", today.AddDays(-2), "{\"tbFILES1\":\"a.jpg\",\"tbFILES2\":\"\"}", today.AddHours(8));
        Exec(sql, "R2", "100000000002", "S001", "A02", "已處理", "漏水", "日立", today.AddDays(10), null, today.AddHours(9));
        Exec(sql, "R3", "100000000003", "S002", "A03", "處理中", "收銀機壞", "日立", today.AddDays(5), null, today.AddHours(10));
        // today.AddDays(-today.Day) is midnight on the last day of the previous month (on the 15th
        // it goes back 15 days), so R4 never falls in this month.
        Exec(sql, "R4", "100000000004", "S001", "A01", "提出", "舊單", "大同", today, null, today.AddDays(-today.Day));
    }

    public static object Value(string sql, params object[] values) {
        System.Data.DataTable dt = Exec(sql, values);
        // Returns null when there are no rows, which is how deletion is asserted.
        return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
    }

    //動作後 LINE 替身收到的通知
    public static string LineSince(Action action) {
        // Counting the lines first means only lines appended by the action are returned, giving an
        // empty string when it writes none; the log file must already exist.
        int before = File.ReadAllLines(LineLog).Length;
        action();
        return string.Join("\n", File.ReadAllLines(LineLog).Skip(before));
    }
}
