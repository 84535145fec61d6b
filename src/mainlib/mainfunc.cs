/*
 * Wraps small single-value lookups against the NEWPMSEntities database. Each lookup goes through
 * Scalar, which opens a fresh NEWPMSEntities, runs one parameterized query and returns the first
 * cell as a string. No rows, null and DBNull all come back as "", so callers get "" for every
 * not-found case.
 */
using System;
using System.Data;

namespace mainlib {
    // 共用函式：使用者、門市、單號與代碼查詢
    public class mainfunc {
        //null 或 DBNull 轉成空字串
        public string ISDBNULLT(object value) {
            if (value == null || value == DBNull.Value) return "";
            return value.ToString();
        }

        //使用者可否開啟作業 sel：1 可以，0 不可以
        public Int32 CheckUserMenu(string USER_ID, string sel) {
            // Any non-zero count gives 1; duplicate menu rows with a count of 2 still yield 1.
            return Scalar("select count(*) from dbo.SYS_usermenu where USER_ID=@p0 and PROC_NAME=@p1", USER_ID, sel) == "0" ? 0 : 1;
        }

        //門市人員：所屬門市編號；總部人員：空字串
        public string GetUserNO_STORE(string USER_ID) {
            // The inner join drops users whose NO_STORE has no row in POS_storedat, so those users
            // get "".
            return Scalar("select u.NO_STORE from dbo.SYS_userdat u join dbo.POS_storedat s on s.NO_STORE = u.NO_STORE where u.USER_ID=@p0", USER_ID);
        }

        //總部人員的所屬編號
        public string GetUserNO_STORE_HQ(string USER_ID) {
            return Scalar("select NO_STORE from dbo.SYS_userdat where USER_ID=@p0", USER_ID);
        }

        //報修單號：日期 + 當日流水號
        public string GetRP_UID() {
            string day = DateTime.Now.ToString("yyyyMMdd");
            // max over the LIKE day + "%" match picks the largest of today's numbers by string
            // order.
            string last = Scalar("select max(RP_UID) from dbo.HQ_Repair where RP_UID like @p0", day + "%");
            // If today's largest is day + "0007", the suffix parses to 7 and the result is day +
            // "0008". With no row today, max() returns null, Scalar turns it into "", and
            // numbering starts at day + "0001".
            Int32 no = last.Length > day.Length ? Convert.ToInt32(last.Substring(day.Length)) + 1 : 1;
            return day + no.ToString("0000");
        }

        //作業名稱
        public dblib.cSYS_PROCDAT GetProcText(string sel) {
            return new dblib.cSYS_PROCDAT {
                PROC_NAME = sel,
                PROC_TEXT = Scalar("select PROC_TEXT from dbo.SYS_procdat where PROC_NAME=@p0", sel)
            };
        }

        //門市名稱
        public dblib.cPOS_NM_STORE GetPOS_NM_STORE(dblib.cPOS_NM_STORE c) {
            // Mutates and returns the same object that was passed in; an unknown NO_STORE sets
            // NM_STORE to "".
            c.NM_STORE = Scalar("select NM_STORE from dbo.POS_storedat where NO_STORE=@p0", c.NO_STORE);
            return c;
        }

        //問題分類名稱
        public string GetRP_TYPE(string CLASS_NO) {
            return Scalar("select CLASS_NAME from dbo.SYS_repairptype where CLASS_NO=@p0", CLASS_NO);
        }

        //第一列第一欄，沒有資料時為空字串
        private string Scalar(string sql, params object[] values) {
            // Each call opens and disposes its own connection, so consecutive lookups never share
            // one.
            using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
                DataTable dt = db.Query(sql, values);
                return dt.Rows.Count > 0 ? ISDBNULLT(dt.Rows[0][0]) : "";
            }
        }
    }
}
