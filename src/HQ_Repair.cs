/*
 * Code-behind for a repair-request page built on a DevExpress grid: it lists HQ_Repair records
 * filtered by store and creation-date range, lets users add, edit and delete them, keeps up to
 * five attachment names per record and exports the grid to XLS. Page_Load sets the edsHQ_REPAIR
 * Where clause on each request, using the user's own store when mf.GetUserNO_STORE returns one,
 * and otherwise the store picked in cbSTORE_NO, whose text is split on ';'. Insert and update
 * handlers copy the store and a FILES JSON built from template text boxes into NewValues before
 * the data source writes. The insert, post-update and pre-delete handlers find subscribed
 * recipients through LINE_clientdoc_d, SYS_userdat and LineNotify, push a summary through
 * mainlib.lineapi and report counts to the browser in the grid's cpUpdatedMessage JS property. The
 * detail-row, cell, edit-form and export handlers all read that JSON back by the keys tbFILES1 to
 * tbFILES5.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

using System.IO;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Drawing;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class HQ_Repair : System.Web.UI.Page {

    #region 結果敘述
    private const Int32 CONST_SUCCEED = 0;  //成功
    private const Int32 CONST_FAILURE = 1;  //失敗

    #endregion

    /// <summary>
    /// CONST_L1, converted with Convert.ToInt16, seeds USER_PREM in each SYS_userdat object built
    /// during recipient lookup; every row read then overwrites it.
    /// </summary>
    private string CONST_L1 = "1";      //一般使用者
    private string CONST_L2 = "2";      //關鍵字
    private string CONST_L3 = "3";      //試算報表

    /// <summary>
    /// Chooses which HQ_Repair rows the grid shows. A non-empty result from mf.GetUserNO_STORE
    /// marks a user tied to one store, who is filtered to that store; an empty result marks a user
    /// who picks the store in cbSTORE_NO. On the first request a UID query value switches the grid
    /// to that single record, and the method returns before any explicit DataBind.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        string MsgId = string.Empty;

        // Menu rights, the default month and the UID value are handled only on the first request;
        // MsgId stays empty on postbacks, so the single-record branch below never runs then.
        if (!Page.IsPostBack) {
            //檢查權限
            if (mf.CheckUserMenu(Session["LoginUserId"].ToString(), Request.QueryString["Sel"]) == 0) {
                // A zero from CheckUserMenu for the Sel query value sends the user back to
                // MainPage; the return keeps the rest of the handler from running.
                Response.Redirect("MainPage.aspx?Sel=" + "HQ_Repair");
                return;
            }

            // First day of the current month: subtracting (Day - 1) days, so on day 17
            // AddDays(-16) lands on day 1. The time of day is kept, but every filter formats only
            // the date part.
            deBEGDT.Date = System.DateTime.Now.AddDays(-System.DateTime.Now.Day + 1);
            // Last day of the current month: move one month ahead and step back by that date's day
            // number. On day 17 of a 30-day month, next month's day 17 minus 17 days gives day 30;
            // on day 31 before a 30-day month, AddMonths clamps to day 30 and minus 30 days gives
            // day 31.
            deENDDT.Date = System.DateTime.Now.AddMonths(1).AddDays(-System.DateTime.Now.AddMonths(1).Day);

            // A non-empty store number ties the user to one store: both the store list source and
            // the repair list are restricted to it.
            string NO_STORE = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());
            if (NO_STORE.Length > 0) {
                edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", NO_STORE);

                // The range covers whole days: the start is formatted at 00:00:00 and the end at
                // 23:59:59, so records created at any time on the last day are included.
                edsHQ_REPAIR.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'",
                                                            NO_STORE, deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));
            }
            else {
                // Users without their own store start on the lowest store number in POS_storedat.
                // If that table has no rows, NO_STORE keeps the value from GetUserNO_STORE_HQ.
                NO_STORE = mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
                DataView dv = new DataView();
                // ORDER BY with OFFSET 0 ROWS FETCH NEXT 1 ROWS ONLY returns at most one row of
                // one column, so the nested loops below copy that single value.
                SqlDataSource1.SelectCommand = "select NO_STORE from dbo.POS_storedat order by NO_STORE offset 0 rows fetch next 1 rows only";
                SqlDataSource1.SelectParameters.Clear();
                dv = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);
                if (dv.Count > 0) {
                    DataTable dt = dv.ToTable();
                    foreach (DataRow dr in dt.Rows) {
                        foreach (DataColumn dc in dt.Columns) {
                            NO_STORE = dr[dc].ToString();
                        }
                    }
                }

                edsHQ_REPAIR.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'",
                                                           NO_STORE, deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));
            }
            // The store combo starts on its first item; later postbacks read the chosen store from
            // its text.
            cbSTORE_NO.SelectedIndex = 0;

            MsgId = mf.ISDBNULLT(Request.QueryString["UID"]);
        }

        // Single-record path: the grid is filtered to the record with this MsgId, its quotes
        // doubled by EscapeEsql, and the pickers and store combo are moved to match it so the next
        // postback's filter still includes it.
        if (MsgId.Length > 0) {
            edsHQ_REPAIR.Where = string.Format("it.MsgId = '{0}'", EscapeEsql(MsgId));

            DataView dv = new DataView();
            SqlDataSource1.SelectParameters.Clear();
            // Parameterised lookup of the record's number, creation date and store, which drive
            // the pickers and the combo below.
            SqlDataSource1.SelectCommand = "select RP_UID,CREATE_DT,NO_STORE from dbo.HQ_Repair where MsgId=@MsgId";
            SqlDataSource1.SelectParameters.Add("MsgId", MsgId);            //單據編號
            dv = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);
            if (dv.Count > 0) {
                string RP_UID = string.Empty;
                DateTime CREATE_DT = DateTime.Now;
                string NO_STORE = string.Empty;

                DataTable dt = new DataTable();
                dt.Columns.Add("RP_UID", typeof(string));               //報修編號
                dt.Columns.Add("CREATE_DT", typeof(DateTime));          //報修日期
                dt.Columns.Add("NO_STORE", typeof(string));             //報修門市編號
                dt = dv.ToTable();
                // Fields are picked by column name, so column order does not matter; if several
                // rows matched, the last one's values would win.
                foreach (DataRow dr in dt.Rows) {
                    foreach (DataColumn dc in dt.Columns) {
                        if (dc.ColumnName == "RP_UID") RP_UID = mf.ISDBNULLT(dr[dc].ToString());
                        if (dc.ColumnName == "CREATE_DT") CREATE_DT = System.Convert.ToDateTime(dr[dc].ToString());

                        if (dc.ColumnName == "NO_STORE") NO_STORE = mf.ISDBNULLT(dr[dc].ToString());
                    }
                }

                // Only a record with both a number and a store moves the pickers; otherwise they
                // keep the current-month range.
                if (RP_UID.Length > 0 && NO_STORE.Length > 0) {
                    // Begin and end both take the creation date, so the next postback's filter
                    // spans exactly that day.
                    deBEGDT.Date = CREATE_DT;
                    deENDDT.Date = CREATE_DT;

                    // Only users without their own store get the combo aligned, since users tied
                    // to a store are filtered by their store whatever the combo shows.
                    if (mf.GetUserNO_STORE(Session["LoginUserId"].ToString()).Length == 0) {
                        // Binding now fills the items so the loop can scan them during this first
                        // request.
                        cbSTORE_NO.DataBind();
                        Boolean chk = false;
                        // Each item is selected in turn and its text before ';' compared with the
                        // record's store, e.g. text 'A01;Name' gives 'A01'. The loop stops on a
                        // match; if none matches, the last item stays selected.
                        for(Int32 i = 0; i < cbSTORE_NO.Items.Count; i++ ) {
                            cbSTORE_NO.SelectedIndex = i;
                            string ID = cbSTORE_NO.SelectedItem.Text;
                            string[] splitstr = ID.Split(';');
                            ID = splitstr[0].Trim();
                            
                            if (ID.Equals(NO_STORE)) chk = true;

                            if (chk) break;
                        }
                    }
                }
            }

            // No row is focused, and the return skips the store and date filters below, which
            // would otherwise replace the MsgId filter.
            ASPxGridView1.FocusedRowIndex = -1;

            return;
        }

        // Postback path for users tied to a store: their own store plus the picker range, then an
        // explicit bind.
        string NO_STORE1 = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());
        if (NO_STORE1.Length > 0) {
            edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", NO_STORE1);
            edsHQ_REPAIR.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'",
                                                            NO_STORE1, deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));
            ASPxGridView1.DataBind();

            return;
        }

        // For users without a store the combo text decides: its part before ';' is the store
        // number, with quotes doubled for the quoted Entity SQL literal.
        NO_STORE1 = mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
        NO_STORE1 = cbSTORE_NO.Text;

        // Text without ';' gives a one-element array, so str[0] is then the whole text, trimmed.
        string[] str = NO_STORE1.Split(';');
        NO_STORE1 = str[0].Trim();
        edsHQ_REPAIR.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'",
                                                        EscapeEsql(NO_STORE1), deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));
        // Rebinding makes the grid reflect the rebuilt filter on this postback.
        ASPxGridView1.DataBind();
    }
    protected void Page_LoadComplete(object sender, EventArgs e) {
    }

    #region MasterDetail
    /// <summary>
    /// Sets up edit-form editors per column as they are created, so each rule applies to both new
    /// and edited rows.
    /// </summary>
    protected void ASPxGridView1_CellEditorInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewEditorEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        string FieldName = e.Column.FieldName;
        // Number, creator and creation date are generated by the insert handlers, so they are
        // shown read-only on a grey background.
        if (FieldName == "RP_UID" || FieldName == "CREATE_ID" || FieldName == "CREATE_DT") {
            e.Editor.ReadOnly = true;
            e.Editor.BackColor = Color.LightGray;
        }

        // Equal MinDate and MaxDate leave today as the only date the creation-date editor accepts.
        if (e.Column.FieldName == "CREATE_DT") {
            (e.Editor as DevExpress.Web.ASPxEditors.ASPxDateEdit).MaxDate = DateTime.Today;
            (e.Editor as DevExpress.Web.ASPxEditors.ASPxDateEdit).MinDate = DateTime.Today;
        }

        // Only users tied to a store are kept from choosing an expiry before today; users without
        // a store get no lower bound.
        if (e.Column.FieldName == "RP_EXPIRY") {
            string NO_STORE = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());
            if (NO_STORE.Length > 0) {
                (e.Editor as DevExpress.Web.ASPxEditors.ASPxDateEdit).MinDate = DateTime.Today;
            }
        }
    }
    /// <summary>
    /// Prefills a new row before the edit form opens. Each template combo is set to its first item
    /// and that item is copied into NewValues, so the form starts on the first store, status,
    /// factory and type.
    /// </summary>
    protected void ASPxGridView1_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        // This GUID only fills the form; RowInserting replaces it with another one.
        e.NewValues["MsgId"] = System.Guid.NewGuid().ToString();
        // RP_UID stays empty in the form; mf.GetRP_UID supplies it when the row is inserted.
        e.NewValues["RP_UID"] = "";
        // CREATE_ID holds the display name from Session LoginUserName, not the login ID used for
        // permission checks.
        e.NewValues["CREATE_ID"] = Session["LoginUserName"].ToString();
        e.NewValues["CREATE_DT"] = DateTime.Now;

        // The local variable shadows the page field so the template lookups use the grid that
        // raised the event.
        DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1 = sender as DevExpress.Web.ASPxGridView.ASPxGridView;
        DevExpress.Web.ASPxGridView.GridViewDataColumn NO_STORE = ASPxGridView1.Columns["NO_STORE"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
        DevExpress.Web.ASPxEditors.ASPxComboBox cbNO_STORE = ASPxGridView1.FindEditRowCellTemplateControl(NO_STORE, "cbNO_STORE") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        // The store is taken from the item Value, while status, factory and type below store the
        // item Text.
        cbNO_STORE.SelectedIndex = 0;
        e.NewValues["NO_STORE"] = cbNO_STORE.SelectedItem.Value.ToString();

        //報修狀態
        DevExpress.Web.ASPxGridView.GridViewDataColumn RP_STATUS = ASPxGridView1.Columns["RP_STATUS"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
        DevExpress.Web.ASPxEditors.ASPxComboBox cbRP_STATUS = ASPxGridView1.FindEditRowCellTemplateControl(RP_STATUS, "cbRP_STATUS") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        cbRP_STATUS.SelectedIndex = 0;
        // A new request cannot pick its status; it starts as the first status item.
        cbRP_STATUS.ReadOnly = true;
        e.NewValues["RP_STATUS"] = cbRP_STATUS.SelectedItem.Text;

        //原廠名稱
        DevExpress.Web.ASPxGridView.GridViewDataColumn RP_FACTORY = ASPxGridView1.Columns["RP_FACTORY"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
        DevExpress.Web.ASPxEditors.ASPxComboBox cbRP_FACTORY = ASPxGridView1.FindEditRowCellTemplateControl(RP_FACTORY, "cbRP_FACTORY") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        cbRP_FACTORY.SelectedIndex = 0;
        e.NewValues["RP_FACTORY"] = cbRP_FACTORY.SelectedItem.Text;

        //問題分類
        DevExpress.Web.ASPxGridView.GridViewDataColumn RP_TYPE = ASPxGridView1.Columns["RP_TYPE"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
        DevExpress.Web.ASPxEditors.ASPxComboBox cbRP_TYPE = ASPxGridView1.FindEditRowCellTemplateControl(RP_TYPE, "cbRP_TYPE") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        cbRP_TYPE.SelectedIndex = 0;
        e.NewValues["RP_TYPE"] = cbRP_TYPE.SelectedItem.Text;

        (sender as DevExpress.Web.ASPxGridView.ASPxGridView).DetailRows.CollapseAllRows();
    }
    /// <summary>
    /// Runs before the data source inserts the row. It fills the generated fields, copies the store
    /// and the attachment names from template controls into NewValues, then notifies subscribed
    /// recipients; the notification goes out from here, before the insert, with text built from
    /// NewValues.
    /// </summary>
    protected void ASPxGridView1_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();
        mainlib.lineapi api = new mainlib.lineapi();

        // This GUID replaces the one set in InitNewRow, so the key written is the one generated
        // here.
        e.NewValues["MsgId"] = System.Guid.NewGuid().ToString();

        //下載單別--單號
        e.NewValues["RP_UID"] = mf.GetRP_UID();
        e.NewValues["CREATE_ID"] = Session["LoginUserName"].ToString();
        e.NewValues["CREATE_DT"] = DateTime.Now;

        //使用下拉式連集，直接INSERT會產生錯誤；必須將INSERT的欄位資料作修改
        DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1 = sender as DevExpress.Web.ASPxGridView.ASPxGridView;
        // The template lookups need the grid; if sender is not a grid, NO_STORE and FILES keep
        // whatever the form posted.
        if (ASPxGridView1 != null) {
            #region 報修地點
            DevExpress.Web.ASPxGridView.GridViewDataColumn NO_STORE = ASPxGridView1.Columns["NO_STORE"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
            DevExpress.Web.ASPxEditors.ASPxComboBox cbNO_STORE = ASPxGridView1.FindEditRowCellTemplateControl(NO_STORE, "cbNO_STORE") as DevExpress.Web.ASPxEditors.ASPxComboBox;
            // SelectedItem must exist here; InitNewRow selected the first store when the form
            // opened.
            e.NewValues["NO_STORE"] = cbNO_STORE.SelectedItem.Value.ToString();
            #endregion

            #region 訊息檔案
            String strFILES = string.Empty;
            DevExpress.Web.ASPxGridView.GridViewDataColumn FILES = ASPxGridView1.Columns["FILES"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
            // pnlFILES is the edit-form template panel of the FILES column that holds the
            // attachment text boxes.
            System.Web.UI.WebControls.Panel pnlFILES = ASPxGridView1.FindEditRowCellTemplateControl(FILES, "pnlFILES") as System.Web.UI.WebControls.Panel;

            #region 使用json
            // Builds the FILES JSON from every ASPxTextBox in pnlFILES, keyed by control ID. With
            // tbFILES1 = a.jpg and tbFILES2 empty the string grows to
            // {"tbFILES1":"a.jpg","tbFILES2":"", and the last comma is then replaced by a closing
            // brace.
            strFILES = "{";
            for (Int32 i = 0; i < pnlFILES.Controls.Count; i++) {
                System.Web.UI.Control C = pnlFILES.Controls[i];
                if (C is DevExpress.Web.ASPxEditors.ASPxTextBox) {
                    DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox = (DevExpress.Web.ASPxEditors.ASPxTextBox)C;
                    if (ASPxTextBox != null) {
                        strFILES += "\"" + ASPxTextBox.ID + "\""  + ":" + "\"" + ASPxTextBox.Text + "\"" +",";
                    }
                }
            }
            // The replacement needs at least one appended text box, because LastIndexOf has to
            // find a comma.
            Int32 index = strFILES.LastIndexOf(",");
            strFILES = strFILES.Remove(index, 1).Insert(index, "}");
            #endregion

            e.NewValues["FILES"] = strFILES;
            #endregion
        }

        #region 通知狀態
        // Recipient step one: LINE_clientdoc_d rows whose PROC_NAME equals the Sel query value and
        // whose comma-separated PROC_GROUP holds the exact entry 新增 contribute their Client_ID.
        // '新增,修改' qualifies, while '修改' or '修改, 新增' (leading space) do not.
        List<String> HQUSER = new List<String>();
        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            dblib.LINE_clientdoc_d LINE_clientdoc_d = new dblib.LINE_clientdoc_d {
                MsgId = "",             //訊息編號
                Client_ID = "",         //LINE申請服務識別碼
                PROC_NAME = mf.ISDBNULLT(Request.QueryString["Sel"]),         //作業名稱
                PROC_TEXT = "",         //作業說明
                PROC_GROUP = "",        //作業類別
                CREATE_ID = "",         //建立者
                CREATE_DT = DateTime.Now,       //建立日期
            };
            // The LINQ query is deferred and runs against the database when the foreach enumerates
            // it.
            var q = (from a in db.LINE_clientdoc_d
                     where a.PROC_NAME == LINE_clientdoc_d.PROC_NAME
                     select a);
            foreach (dblib.LINE_clientdoc_d aa in q) {
                LINE_clientdoc_d.MsgId = mf.ISDBNULLT(aa.MsgId);
                LINE_clientdoc_d.Client_ID = mf.ISDBNULLT(aa.Client_ID);
                LINE_clientdoc_d.PROC_NAME = mf.ISDBNULLT(aa.PROC_NAME);
                LINE_clientdoc_d.PROC_TEXT = mf.ISDBNULLT(aa.PROC_TEXT);
                LINE_clientdoc_d.PROC_GROUP = mf.ISDBNULLT(aa.PROC_GROUP);
                LINE_clientdoc_d.CREATE_ID = mf.ISDBNULLT(aa.CREATE_ID);
                LINE_clientdoc_d.CREATE_DT = Convert.ToDateTime(aa.CREATE_DT);

                if (LINE_clientdoc_d.PROC_GROUP.Length > 0) {
                    string[] arrPROC_GROUP = LINE_clientdoc_d.PROC_GROUP.Split(',');
                    foreach (string PROC_GROUP in arrPROC_GROUP) {
                        if (PROC_GROUP.Equals("新增")) {
                            HQUSER.Add(LINE_clientdoc_d.Client_ID);
                        }
                    }
                }
            }
        }

        // With no subscribed client ID the insert ends with the plain completion message and no
        // further lookups.
        if (HQUSER.Count == 0) {
            (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = "新增完成。";
            return;
        }

        // Recipient step two: for each Client_ID, every user with CANCEL = 'N' whose
        // comma-separated Client_ID list contains it and whose NO_STORE equals the new row's store
        // is added as 'clientId,userId,'. Repeated client IDs are not merged, so such a user is
        // listed once per repetition.
        List<String> USERDAT = new List<String>();
        Int32 USERDAT_I = 0;
        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) { 
            try {
                for (USERDAT_I = 0; USERDAT_I < HQUSER.Count; USERDAT_I++) {
                    dblib.SYS_userdat sysdat = new dblib.SYS_userdat {
                        MsgId = "",         //訊息編號
                        USER_ID = "",       //使用者帳號
                        USER_PASSWD = "",    //登入密碼
                        USER_NAME = "",     //登入名稱
                        USER_DEPT = "",     //所屬部門
                        USER_MEMO = "",     //主管備註
                        USER_PREM = Convert.ToInt16(CONST_L1),     //最高權限, 目前分為:[1]一般使用者 [2]關鍵字 [3]試算報表
                        CREATE_ID = "",     //建立者
                        CREATE_DT = DateTime.Now,       //建立日期
                        NO_STORE = "",      //所屬編號
                        CANCEL = "",        //註銷 [Y]已經註銷 [N]沒有註銷
                        TEL1 = "",          //組統電話
                        TEL2 = "",          //行動電話
                        EMAIL = "",         //電子郵件
                        IMG = "",           //頭貼相片
                        Client_ID = "",     //LINE申請服務識別碼
                    };
                    // The user query runs once for each Client_ID in HQUSER.
                    var q = (from a in db.SYS_userdat
                             where a.CANCEL == "N"
                             select a);
                    foreach (dblib.SYS_userdat aa in q) {
                        sysdat.MsgId = mf.ISDBNULLT(aa.MsgId);
                        sysdat.USER_ID = mf.ISDBNULLT(aa.USER_ID);
                        sysdat.USER_PASSWD = mf.ISDBNULLT(aa.USER_PASSWD);
                        sysdat.USER_NAME = mf.ISDBNULLT(aa.USER_NAME);
                        sysdat.USER_DEPT = mf.ISDBNULLT(aa.USER_DEPT);
                        sysdat.USER_MEMO = mf.ISDBNULLT(aa.USER_MEMO);
                        sysdat.USER_PREM = Convert.ToInt16(aa.USER_PREM);
                        sysdat.CREATE_ID = mf.ISDBNULLT(aa.CREATE_ID);
                        sysdat.CREATE_DT = Convert.ToDateTime(aa.CREATE_DT);
                        sysdat.NO_STORE = mf.ISDBNULLT(aa.NO_STORE);
                        sysdat.CANCEL = mf.ISDBNULLT(aa.CANCEL);
                        sysdat.TEL1 = mf.ISDBNULLT(aa.TEL1);
                        sysdat.TEL2 = mf.ISDBNULLT(aa.TEL2);
                        sysdat.EMAIL = mf.ISDBNULLT(aa.EMAIL);
                        sysdat.IMG = mf.ISDBNULLT(aa.IMG);
                        sysdat.Client_ID = mf.ISDBNULLT(aa.Client_ID);

                        // Client_ID may hold several IDs separated by commas; one piece must match
                        // exactly, so a stray space prevents a match.
                        string[] arrClient_ID = sysdat.Client_ID.Split(',');
                        foreach (string cs in arrClient_ID) {
                            // e.NewValues["NO_STORE"] holds the string copied from the combo
                            // above, so Equals compares the two store numbers as text.
                            if (cs.Equals(HQUSER[USERDAT_I]) && sysdat.NO_STORE.Equals(e.NewValues["NO_STORE"])) {
                                string strPUSER = string.Format("{0},{1},", HQUSER[USERDAT_I], sysdat.USER_ID);
                                USERDAT.Add(strPUSER);
                            }
                        }
                    }
                }
            }
            finally { }
        }

        // No matching user means nobody to notify, so the plain completion message is set.
        if (USERDAT.Count == 0) {
            (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = "新增完成。";
            return;
        }

        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            try {
                // The message fields come from NewValues, including the number from GetRP_UID and
                // the store from the combo.
                dblib.HQ_Repair HQ_Repair = new dblib.HQ_Repair {
                    MsgId = mf.ISDBNULLT(e.NewValues["MsgId"]),
                    RP_UID = mf.ISDBNULLT(e.NewValues["RP_UID"]),
                    NO_STORE = mf.ISDBNULLT(e.NewValues["NO_STORE"]),
                    RP_TYPE = mf.ISDBNULLT(e.NewValues["RP_TYPE"]),
                    
                    CREATE_DT = Convert.ToDateTime(e.NewValues["CREATE_DT"]),
                    RP_STATUS = mf.ISDBNULLT(e.NewValues["RP_STATUS"]),
                    RP_CONTENT = mf.ISDBNULLT(e.NewValues["RP_CONTENT"]),
                    RP_EXPIRY = Convert.ToDateTime(e.NewValues["RP_EXPIRY"]),

                    CREATE_ID = mf.ISDBNULLT(e.NewValues["CREATE_ID"])
                };
                List<String> list = new List<String>();
                Int32 Success_Number = 0, Failure_number = 0;
                string MEMOINFO = string.Empty;

                #region 發送LINE訊息
                // The message heading is the process text from mf.GetProcText for Sel, or the
                // literal HQ_Repair when that text is empty.
                dblib.cSYS_PROCDAT cSYS_PROCDAT = new dblib.cSYS_PROCDAT();
                cSYS_PROCDAT = mf.GetProcText(mf.ISDBNULLT(Request.QueryString["Sel"]));
                if (cSYS_PROCDAT.PROC_TEXT.Length > 0) MEMOINFO = string.Format("{0}", cSYS_PROCDAT.PROC_TEXT);
                else MEMOINFO = "HQ_Repair";

                // The store number becomes its display name through mf.GetPOS_NM_STORE, and
                // RP_TYPE its label through mf.GetRP_TYPE, for the message lines.
                string NO_STORENAME = string.Empty;
                dblib.cPOS_NM_STORE cPOS_NM_STORE = new dblib.cPOS_NM_STORE();
                cPOS_NM_STORE.MsgId = "";
                cPOS_NM_STORE.NO_STORE = HQ_Repair.NO_STORE;
                cPOS_NM_STORE.NM_STORE = "";
                cPOS_NM_STORE.KEY_TEXT = "";
                cPOS_NM_STORE = mf.GetPOS_NM_STORE(cPOS_NM_STORE);
                NO_STORENAME = cPOS_NM_STORE.NM_STORE;

                string PROC_GROUP = mf.GetRP_TYPE(HQ_Repair.RP_TYPE);

                string PageAddr = System.Web.Configuration.WebConfigurationManager.AppSettings["PageAddr"];


                // The message starts with a newline and holds one 【label】value pair per line,
                // ending with a tag naming the action; DateTime values use their default string
                // format.
                string strMsg = string.Empty;
                strMsg += System.Environment.NewLine;
                strMsg += string.Format("【{0}】{1}", "通報作業", MEMOINFO) + System.Environment.NewLine;
                strMsg += string.Format("【{0}】{1}", "報修編號", HQ_Repair.RP_UID) + System.Environment.NewLine;
                strMsg += string.Format("【{0}】{1}", "報修門市", NO_STORENAME) + System.Environment.NewLine;
                strMsg += string.Format("【{0}】{1}", "報修日期", HQ_Repair.CREATE_DT) + System.Environment.NewLine;
                strMsg += string.Format("【{0}】{1}", "報修狀態", HQ_Repair.RP_STATUS) + System.Environment.NewLine;
                strMsg += string.Format("【{0}】{1}", "報修問題", HQ_Repair.RP_CONTENT) + System.Environment.NewLine;                              
                strMsg += string.Format("【{0}】{1}", "報修期限", HQ_Repair.RP_EXPIRY) + System.Environment.NewLine;
                strMsg += string.Format("【{0}】{1}", "問題分類", PROC_GROUP) + System.Environment.NewLine;
                strMsg += string.Format("【{0}】{1}", "報修人", HQ_Repair.CREATE_ID) + System.Environment.NewLine;
                strMsg += string.Format("({0})", "單據新增") + System.Environment.NewLine;


                string MEMOINFO2 = string.Empty;
                // Each USERDAT entry 'clientId,userId,' splits into three parts, the third empty;
                // the first two select the LineNotify token rows.
                for (Int32 j = 0; j < USERDAT.Count; j++) {
                    string[] item = USERDAT[j].Split(',');

                    string strClient_ID = item[0];
                    string strUSER_ID = item[1];
                    //查詢欄位：LineNotify、使用者帳號：strUSER_ID
                    dblib.LineNotify LineNotify = new dblib.LineNotify();
                    LineNotify.access_token = "";            //權杖
                    LineNotify.authorize_code = "";          //驗證碼
                    LineNotify.Client_ID = strClient_ID;     //LINE申請服務識別碼
                    LineNotify.CREATE_ID = strUSER_ID;       //建立者
                    LineNotify.CREATE_DT = DateTime.Now;   //建立日期
                    Int32 LineNOTIFY_result = 0;
                    var p = (from b in db.LineNotify
                             where b.Client_ID == LineNotify.Client_ID &&
                                      b.CREATE_ID == LineNotify.CREATE_ID
                             select b);
                    // If several token rows match, the last one read supplies the token;
                    // LineNOTIFY_result counts them, and zero means the user has no token and is
                    // skipped.
                    foreach (var bb in p) {
                        LineNotify.access_token = mf.ISDBNULLT(bb.access_token);
                        LineNotify.authorize_code = mf.ISDBNULLT(bb.authorize_code);
                        LineNotify.Client_ID = mf.ISDBNULLT(bb.Client_ID);
                        LineNotify.CREATE_ID = mf.ISDBNULLT(bb.CREATE_ID);
                        LineNotify.CREATE_DT = Convert.ToDateTime(bb.CREATE_DT);

                        LineNOTIFY_result += 1;
                    }
                    if (LineNOTIFY_result > 0) {
                        // An empty result counts as success; any non-empty result counts as a
                        // failure and its text is kept for the summary.
                        string result = api.Notification(LineNotify.access_token, strMsg);   //發送訊息
                        if (result.Length > 0) {
                            list.Add(result);
                            Failure_number += 1;
                        }
                        else {
                            Success_Number += 1;
                        }

                        MEMOINFO2 += string.Format("{0},{1},{2},", LineNotify.Client_ID, LineNotify.CREATE_ID, LineNotify.access_token) + System.Environment.NewLine;
                    }
                }

                // The summary goes to the client as cpUpdatedMessage; two sends with one failure
                // give 成功 1 筆，失敗 1 筆.
                if (list.Count == 0) {
                    String todoItem = "";
                    todoItem += String.Format("新增完成，LINE發送訊息<{0}>。", String.Format("發送完成，成功 {0} 筆，失敗 {1} 筆。", Success_Number, Failure_number)) + System.Environment.NewLine;
                    (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = todoItem;
                }
                else {
                    // Failure texts follow the summary line, one per line, in sending order.
                    String todoItem = "";
                    todoItem += String.Format("新增完成，LINE發送訊息<{0}>。", String.Format("發送完成，成功 {0} 筆，失敗 {1} 筆。", Success_Number, Failure_number)) +  System.Environment.NewLine;
                    for (Int32 j = 0; j < list.Count; j++) {
                        todoItem += list[j] + System.Environment.NewLine;
                    }
                    (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = todoItem;
                }
                #endregion 發送LINE訊息
            }
            finally { }
        }
        #endregion
    }
    /// <summary>
    /// Prepares an edit for writing the same way RowInserting prepares a new row: the store comes
    /// from the template combo and FILES is rebuilt from the text boxes, replacing the stored names
    /// with what the boxes hold on save. Notification for edits happens in RowUpdated, after the
    /// write.
    /// </summary>
    protected void ASPxGridView1_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        //使用下拉式連集，直接INSERT會產生錯誤；必須將INSERT的欄位資料作修改
        DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1 = sender as DevExpress.Web.ASPxGridView.ASPxGridView;

        // If sender is not a grid, NO_STORE and FILES keep the values the form posted.
        if (ASPxGridView1 != null) {
            #region 報修地點
            DevExpress.Web.ASPxGridView.GridViewDataColumn NO_STORE = ASPxGridView1.Columns["NO_STORE"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
            DevExpress.Web.ASPxEditors.ASPxComboBox cbNO_STORE = ASPxGridView1.FindEditRowCellTemplateControl(NO_STORE, "cbNO_STORE") as DevExpress.Web.ASPxEditors.ASPxComboBox;
            e.NewValues["NO_STORE"] = cbNO_STORE.SelectedItem.Value.ToString();
            #endregion

            #region 訊息檔案
            String strFILES = string.Empty;
            DevExpress.Web.ASPxGridView.GridViewDataColumn FILES = ASPxGridView1.Columns["FILES"] as DevExpress.Web.ASPxGridView.GridViewDataColumn;
            System.Web.UI.WebControls.Panel pnlFILES = ASPxGridView1.FindEditRowCellTemplateControl(FILES, "pnlFILES") as System.Web.UI.WebControls.Panel;

            #region 使用json
            // Same JSON layout as on insert, keyed by text box ID, so DetailRowExpandedChanged,
            // GetFiles and the export read tbFILES1 to tbFILES5 back.
            strFILES = "{";
            for (Int32 i = 0; i < pnlFILES.Controls.Count; i++) {
                System.Web.UI.Control C = pnlFILES.Controls[i];
                if (C is DevExpress.Web.ASPxEditors.ASPxTextBox) {
                    DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox = (DevExpress.Web.ASPxEditors.ASPxTextBox)C;
                    if (ASPxTextBox != null) {
                        strFILES += "\"" + ASPxTextBox.ID + "\"" + ":" + "\"" + ASPxTextBox.Text + "\"" + ",";
                    }
                }
            }
            Int32 index = strFILES.LastIndexOf(",");
            strFILES = strFILES.Remove(index, 1).Insert(index, "}");
            #endregion

            e.NewValues["FILES"] = strFILES;
            #endregion
        }
    }
    /// <summary>
    /// When a detail row opens or closes, focuses that row and lists its attachments as links in
    /// the expandFILES panel, or shows expandMesg when there are none.
    /// </summary>
    protected void ASPxGridView1_DetailRowExpandedChanged(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewDetailRowEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1 = sender as DevExpress.Web.ASPxGridView.ASPxGridView;
        if (ASPxGridView1 != null) {
            // Focusing the expanded row lets the next lines read its FILES through
            // FocusedRowIndex.
            ASPxGridView1.FocusedRowIndex = e.VisibleIndex;

            string strFILES1 = string.Empty;
            string strFILES2 = string.Empty;
            string strFILES3 = string.Empty;
            string strFILES4 = string.Empty;
            string strFILES5 = string.Empty;
            string REPAIRPath1 = string.Empty;

            string FILES = string.Empty;

            // Link addresses use the REPAIRPath11 app setting as a prefix joined directly to the
            // file name.
            REPAIRPath1 = System.Web.Configuration.WebConfigurationManager.AppSettings["REPAIRPath11"];
            FILES = ASPxGridView1.GetRowValues(ASPxGridView1.FocusedRowIndex, "FILES").ToString();
            if (FILES.Length > 0) {
                try {
                    // Properties are matched by name, so only tbFILES1 to tbFILES5 are used and
                    // other keys are ignored; a parse error clears all five names.
                    JObject values = JObject.Parse(FILES);
                    string[] itemFields = values.Properties().Select(item => item.Name).ToArray();
                    string[] itemValues = values.Properties().Select(item => item.Value.ToString()).ToArray();

                    for (int i = 0; i < values.Count; i++) {
                        string itemField = itemFields[i];
                        // Double quotes are stripped from each value before use.
                        string itemValue = itemValues[i].Replace("\"", "");

                        if (itemField.Equals("tbFILES1")) {
                            strFILES1 = itemValue;
                        }
                        if (itemField.Equals("tbFILES2")) {
                            strFILES2 = itemValue;
                        }
                        if (itemField.Equals("tbFILES3")) {
                            strFILES3 = itemValue;
                        }
                        if (itemField.Equals("tbFILES4")) {
                            strFILES4 = itemValue;
                        }
                        if (itemField.Equals("tbFILES5"))
                        {
                            strFILES5 = itemValue;
                        }
                    }
                }
                catch(Exception) {
                    strFILES1 = string.Empty;
                    strFILES2 = string.Empty;
                    strFILES3 = string.Empty;
                    strFILES4 = string.Empty;
                    strFILES5 = string.Empty;
                }

            }

            // The search covers the whole grid and takes the first panel with this ID found
            // depth-first.
            DevExpress.Web.ASPxPanel.ASPxPanel expandFILES = FindControl<DevExpress.Web.ASPxPanel.ASPxPanel>(ASPxGridView1, "expandFILES");
            if (expandFILES != null) {
                // Link IDs start at ASPxHyperLink100 and advance only when a link is added, so
                // files in slots 1 and 3 get ASPxHyperLink100 and ASPxHyperLink101.
                Int32 LinkBtn = 100;
                Int32 LinkBtn_I = 0;
                // Indexes 0 to 4 map onto tbFILES1 to tbFILES5; an empty slot leaves LinkBtnID
                // empty and adds no link.
                for (Int32 i = 0; i < 5; i++) {
                    string LinkBtnID = string.Empty;
                    string LinkBtnFILES = string.Empty;
                    string ShowFILES = string.Empty;
                    string CreateFILES = string.Empty;

                    if (i == 0) { 
                        if (strFILES1.Length > 0) {
                            LinkBtnID = string.Format("ASPxHyperLink{0}", LinkBtn);
                            LinkBtnFILES = strFILES1;
                            ShowFILES = string.Format("{0}{1}", REPAIRPath1, strFILES1);
                            LinkBtn_I += 1;
                        }
                    }
                    else if (i == 1) {
                        if (strFILES2.Length > 0) {
                            LinkBtnID = string.Format("ASPxHyperLink{0}", LinkBtn);
                            LinkBtnFILES = strFILES2;
                            ShowFILES = string.Format("{0}{1}", REPAIRPath1, strFILES2);
                            LinkBtn_I += 1;
                        }
                    }
                    else if (i == 2) {
                        if (strFILES3.Length > 0) {
                            LinkBtnID = string.Format("ASPxHyperLink{0}", LinkBtn);
                            LinkBtnFILES = strFILES3;
                            ShowFILES = string.Format("{0}{1}", REPAIRPath1, strFILES3);
                            LinkBtn_I += 1;
                        }
                    }
                    else if (i == 3) {
                        if (strFILES4.Length > 0) {
                            LinkBtnID = string.Format("ASPxHyperLink{0}", LinkBtn);
                            LinkBtnFILES = strFILES4;
                            ShowFILES = string.Format("{0}{1}", REPAIRPath1, strFILES4);
                            LinkBtn_I += 1;
                        }
                    }
                    else if (i == 4) {
                        if (strFILES5.Length > 0)
                        {
                            LinkBtnID = string.Format("ASPxHyperLink{0}", LinkBtn);
                            LinkBtnFILES = strFILES5;
                            ShowFILES = string.Format("{0}{1}", REPAIRPath1, strFILES5);
                            LinkBtn_I += 1;
                        }
                    }

                    if (LinkBtnID.Length > 0) {
                        // Each link shows the file name and opens its address in a new window.
                        DevExpress.Web.ASPxEditors.ASPxHyperLink hLink = new DevExpress.Web.ASPxEditors.ASPxHyperLink();
                        hLink.CssPostfix = "button";
                        hLink.CssClass = "button mail icon";
                        hLink.ID = LinkBtnID;
                        hLink.Text = LinkBtnFILES;
                        hLink.NavigateUrl = ShowFILES;
                        hLink.Target = "_blank";
                        expandFILES.Controls.Add(hLink);

                        LinkBtn += 1;
                    }
                }

                // LinkBtn_I counts the links added; zero shows expandMesg instead.
                DevExpress.Web.ASPxEditors.ASPxLabel expandMesg = FindControl<DevExpress.Web.ASPxEditors.ASPxLabel>(ASPxGridView1, "expandMesg");
                if (LinkBtn_I == 0) {
                    expandMesg.Visible = true;
                }
                else {
                    expandMesg.Visible = false;
                }
            }
        }
    }
    /// <summary>
    /// Runs for each data cell: fills the store, attachment and type labels, and sets up the store
    /// and status combos of the edit form.
    /// </summary>
    protected void ASPxGridView1_HtmlDataCellPrepared(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableDataCellEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1 = sender as DevExpress.Web.ASPxGridView.ASPxGridView;

        if (ASPxGridView1 != null) {
            //報修地點
            if (e.DataColumn.FieldName == "NO_STORE") {
                // The label shows the store's name looked up from the cell's store number.
                DevExpress.Web.ASPxEditors.ASPxLabel labNO_STORE = ASPxGridView1.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labNO_STORE") as DevExpress.Web.ASPxEditors.ASPxLabel;
                dblib.cPOS_NM_STORE cPOS_NM_STORE = new dblib.cPOS_NM_STORE();
                cPOS_NM_STORE.MsgId = "";
                cPOS_NM_STORE.NO_STORE = mf.ISDBNULLT(e.CellValue.ToString());
                cPOS_NM_STORE.NM_STORE = "";
                cPOS_NM_STORE.KEY_TEXT = "";
                cPOS_NM_STORE = mf.GetPOS_NM_STORE(cPOS_NM_STORE);
                labNO_STORE.Text = cPOS_NM_STORE.NM_STORE;

                // The combo is searched across the whole grid, so the first cbNO_STORE in the
                // control tree is used; a single item is selected outright, otherwise the item
                // whose Value equals this cell's store.
                DevExpress.Web.ASPxEditors.ASPxComboBox cbNO_STORE = FindControl<DevExpress.Web.ASPxEditors.ASPxComboBox>(ASPxGridView1, "cbNO_STORE");
                if (cbNO_STORE != null) {
                    if (cbNO_STORE.Items.Count == 1) {
                        cbNO_STORE.SelectedIndex = 0;
                    }
                    else {
                        // The loop stops at the first matching Value; with no match the selection
                        // is left as it was.
                        for (Int32 i = 0; i < cbNO_STORE.Items.Count; i++) {
                            string NO_STORE = cbNO_STORE.Items[i].Value.ToString();
                            Boolean chk = false;

                            if (NO_STORE.Equals(mf.ISDBNULLT(e.CellValue.ToString()))) {
                                cbNO_STORE.SelectedIndex = i;
                                chk = true;
                            }

                            if (chk) break;
                        }
                    }

                    // Outside new-row editing the combo is disabled, so an existing record keeps
                    // its store.
                    if (!ASPxGridView1.IsNewRowEditing) {
                        cbNO_STORE.Enabled = false;
                    }
                }
            }
            //訊息檔案
            if (e.DataColumn.FieldName == "FILES") {
                DevExpress.Web.ASPxEditors.ASPxLabel labFILES = ASPxGridView1.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labFILES") as DevExpress.Web.ASPxEditors.ASPxLabel;

                // Counts non-empty names in the FILES JSON.
                // {"tbFILES1":"a.jpg","tbFILES2":"","tbFILES3":"b.pdf"} concatenates to
                // 'a.jpgb.pdf' with two non-empty names, so the label reads 有 2 個附件; all-empty
                // names or invalid JSON leave it blank.
                string FILES = mf.ISDBNULLT(e.CellValue);
                string ShowFILES = string.Empty;
                Int32 ShowFILES_I = 0;
                if (FILES.Length > 0) {
                    try
                    {
                        JObject values = JObject.Parse(FILES);
                        string[] itemFields = values.Properties().Select(item => item.Name).ToArray();
                        string[] itemValues = values.Properties().Select(item => item.Value.ToString()).ToArray();

                        if (values.Count > 0)
                        {
                            for (int i = 0; i < values.Count; i++)
                            {
                                string itemField = itemFields[i];
                                string itemValue = itemValues[i].Replace("\"", "");
                                ShowFILES += itemValue;

                                if (itemValue.Length > 0) ShowFILES_I += 1;
                            }
                        }
                    }
                    catch (Exception) { ShowFILES = ""; }
                }

                if (ShowFILES.Length == 0) {
                    labFILES.Text = "";
                }
                else {
                    labFILES.Text = string.Format("有 {0} 個附件", ShowFILES_I);
                }
            }
            //狀態
            if(e.DataColumn.FieldName == "RP_STATUS") {
                // Users tied to a store get a read-only status combo; only users without a store
                // can change the status.
                DevExpress.Web.ASPxEditors.ASPxComboBox cbRP_STATUS = FindControl<DevExpress.Web.ASPxEditors.ASPxComboBox>(ASPxGridView1, "cbRP_STATUS");
                if (cbRP_STATUS != null) {
                    string NO_STORE = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());
                    if (NO_STORE.Length > 0) {
                        cbRP_STATUS.ReadOnly = true;
                    }
                }
            }
            //問題分類
            if (e.DataColumn.FieldName == "RP_TYPE") {
                // The label shows the type name from mf.GetRP_TYPE instead of the stored code.
                DevExpress.Web.ASPxEditors.ASPxLabel labRP_TYPE = ASPxGridView1.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labRP_TYPE") as DevExpress.Web.ASPxEditors.ASPxLabel;
                string RP_TYPE = mf.GetRP_TYPE(mf.ISDBNULLT(e.CellValue.ToString()));
                labRP_TYPE.Text = RP_TYPE;
            }
        }
    }
    /// <summary>
    /// For users tied to a store, hides Edit and Delete on every row whose trimmed status is not
    /// 提出, so once handling starts only users without a store can change or remove the request.
    /// Calls with a negative visible index are skipped.
    /// </summary>
    protected void ASPxGridView1_CommandButtonInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCommandButtonEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1 = sender as DevExpress.Web.ASPxGridView.ASPxGridView;

        string NO_STORE = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());
        if (NO_STORE.Length > 0) {
            if (ASPxGridView1 != null && e.VisibleIndex >= 0) {
                string RP_STATUS = ASPxGridView1.GetRowValues(e.VisibleIndex, "RP_STATUS").ToString().Trim();
                if (!RP_STATUS.Equals("提出")) {
                    if (e.ButtonType == DevExpress.Web.ASPxGridView.ColumnCommandButtonType.Delete) {
                        e.Visible = false;
                    }

                    if (e.ButtonType == DevExpress.Web.ASPxGridView.ColumnCommandButtonType.Edit) {
                        e.Visible = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requires the problem text and the expiry date; each missing field marks its column and adds
    /// its label to the row error. With both missing on a new row the row error reads
    /// 新增錯誤(報修問題)(維修期限); an edited row gets the prefix 修改錯誤.
    /// </summary>
    protected void ASPxGridView1_RowValidating(object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        Boolean chkNull = false;
        string chkText = "";

        // The value passed through mf.ISDBNULLT is tested by length, so an empty value fails the
        // check.
        if (mf.ISDBNULLT(e.NewValues["RP_CONTENT"]).Length == 0) {
            AddError(e.Errors, ASPxGridView1.Columns["RP_CONTENT"], "請輸入報修問題");
            chkText += "(報修問題)";
            chkNull = true;
        }

        if (mf.ISDBNULLT(e.NewValues["RP_EXPIRY"]).Length == 0) {
            AddError(e.Errors, ASPxGridView1.Columns["RP_EXPIRY"], "請輸入維修期限");
            chkText += "(維修期限)";
            chkNull = true;
        }

        if (chkNull) {
            if (ASPxGridView1.IsNewRowEditing) {
                e.RowError = "新增錯誤" + chkText;
            }
            else {
                e.RowError = "修改錯誤" + chkText;
            }
        }
    }
    /// <summary>
    /// Keeps the first message per column: an error for a column already in the dictionary is
    /// dropped.
    /// </summary>
    void AddError(Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string> errors, DevExpress.Web.ASPxGridView.GridViewColumn column, string errorText) {
        if (errors.ContainsKey(column)) return;
        errors[column] = errorText;
    }

    /// <summary>
    /// Opening the edit form collapses every detail row, as InitNewRow does for new rows.
    /// </summary>
    protected void ASPxGridView1_StartRowEditing(object sender, DevExpress.Web.Data.ASPxStartRowEditingEventArgs e) {
        (sender as DevExpress.Web.ASPxGridView.ASPxGridView).DetailRows.CollapseAllRows();
    }
    /// <summary>
    /// Replaces the default header-filter values with lookup lists.
    /// </summary>
    protected void ASPxGridView1_HeaderFilterFillItems(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewHeaderFilterEventArgs e) {
        #region 問題分類
        if (e.Column.FieldName == "RP_TYPE") {
            // Clearing first drops the values the grid gathered from the data.
            e.Values.Clear();

            DataView CLASS_NO = new DataView();
            // SqlDataSource1 is shared with Page_Load, so its command and parameters are reset
            // before each use.
            SqlDataSource1.SelectCommand = "select CLASS_NO,CLASS_NAME from dbo.SYS_repairptype";
            SqlDataSource1.SelectParameters.Clear();
            CLASS_NO = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);
            if (CLASS_NO.Count > 0) {
                DataTable dt = CLASS_NO.ToTable();
                foreach (DataRow dr in dt.Rows) {
                    string COL_CLASS = string.Empty;
                    string COL_NAME = string.Empty;

                    foreach (DataColumn dc in dt.Columns) {
                        if (dc.ColumnName == "CLASS_NO") {
                            COL_CLASS = dr[dc].ToString();
                        }

                        if (dc.ColumnName == "CLASS_NAME") {
                            COL_NAME = dr[dc].ToString();
                        }
                    }
                    // The item shows the class name while its criterion compares RP_TYPE with the
                    // class number stored in the rows.
                    e.AddValue(string.Format("{0}", COL_NAME), string.Empty, string.Format("[RP_TYPE] = '{0}'", COL_CLASS));
                }
            }
        }
        #endregion

        #region 原廠名稱
        if (e.Column.FieldName == "RP_FACTORY") {
            e.Values.Clear();

            DataView UNIT_NAME_dv = new DataView();
            SqlDataSource1.SelectCommand = "select UNIT_NAME from dbo.SYS_factory order by UNIT_NAME";
            SqlDataSource1.SelectParameters.Clear();
            UNIT_NAME_dv = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);
            if (UNIT_NAME_dv.Count > 0) {
                DataTable dt = UNIT_NAME_dv.ToTable();
                foreach (DataRow dr in dt.Rows) {
                    foreach (DataColumn dc in dt.Columns) {
                        // The query selects one column, so each row adds one item that filters on
                        // the factory name.
                        e.AddValue(string.Format("{0}", dr[dc].ToString()), string.Empty, string.Format("[RP_FACTORY] = '{0}'", dr[dc].ToString()));
                    }
                }
            }
        }
        #endregion

        #region 報修狀態
        if (e.Column.FieldName == "RP_STATUS") {
            e.Values.Clear();

            // The four statuses are fixed here; 提出 and 處理中 are also the values
            // CommandButtonInitialize and HtmlRowPrepared test.
            e.AddValue("提出", string.Empty, string.Format("[RP_STATUS] = '{0}'", "提出"));
            e.AddValue("處理中", string.Empty, string.Format("[RP_STATUS] = '{0}'", "處理中"));
            e.AddValue("已處理", string.Empty, string.Format("[RP_STATUS] = '{0}'", "已處理"));
            e.AddValue("已結案", string.Empty, string.Format("[RP_STATUS] = '{0}'", "已結案"));
        }
        #endregion
    }

    #endregion

    #region FileUpload
    /// <summary>
    /// Page-wide search: starts the generic search from the page itself.
    /// </summary>
    public T FindControl<T>(string id) where T : System.Web.UI.Control {
        return FindControl<T>(this.Page, id);
    }

    /// <summary>
    /// Depth-first search for a control of type T whose ID matches case-insensitively, returning
    /// null when none is found. Only children of other types are recursed into, so a T nested
    /// inside another T with a different ID is not reached.
    /// </summary>
    public static T FindControl<T>(System.Web.UI.Control startingControl, string id) where T : System.Web.UI.Control {
        T found = default(T);

        int controlCount = startingControl.Controls.Count;
        if (controlCount > 0) {
            for (int i = 0; i < controlCount; i++) {
                System.Web.UI.Control activeControl = startingControl.Controls[i];
                if (activeControl is T) {
                    found = startingControl.Controls[i] as T;
                    if (String.Compare(id, found.ID, true) == 0) {
                        //found the control, so exit the loop
                        break;
                    }
                    else found = default(T);
                }
                else found = FindControl<T>(activeControl, id);

                // Stops at the first hit, whether direct or returned by the recursion.
                if (found != null) break;
            }
        }
        return found;
    }

    /// <summary>
    /// Queues a browser alert that runs when the page loads; the message is placed between single
    /// quotes in the script. Reusing the key ALERT means a second call in the same request is
    /// ignored.
    /// </summary>
    public void showAlert(string mesg) {

        ScriptManager.RegisterStartupScript(this, this.GetType(), "ALERT", "alert('" + mesg + "');", true);

    }

    /// <summary>
    /// Returns the stored file name for text box id (tbFILES1 to tbFILES5) of the row open in the
    /// edit form, read from its FILES JSON; new rows, unknown IDs and invalid JSON give an empty
    /// string.
    /// </summary>
    protected string GetFiles(String id) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        String strFILES1 = string.Empty;
        String strFILES2 = string.Empty;
        String strFILES3 = string.Empty;
        String strFILES4 = string.Empty;
        String strFILES5 = string.Empty;

        String fileName = string.Empty;

        DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1 = FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");
        if (ASPxGridView1 != null) {
            if (ASPxGridView1.IsNewRowEditing) {
                fileName = "";
            }
            else {
                string FILES = string.Empty;
                // EditingRowVisibleIndex points at the row open in the edit form.
                FILES = mf.ISDBNULLT(ASPxGridView1.GetRowValues(ASPxGridView1.EditingRowVisibleIndex, "FILES"));
                if (FILES.Length > 0) {
                    try {
                        JObject values = JObject.Parse(FILES);
                        string[] itemFields = values.Properties().Select(item => item.Name).ToArray();
                        string[] itemValues = values.Properties().Select(item => item.Value.ToString()).ToArray();

                        for (int i = 0; i < values.Count; i++) {
                            string itemField = itemFields[i];
                            string itemValue = itemValues[i].Replace("\"", "");

                            if (itemField.Equals("tbFILES1")) {
                                strFILES1 = itemValue;
                            }
                            if (itemField.Equals("tbFILES2")) {
                                strFILES2 = itemValue;
                            }
                            if (itemField.Equals("tbFILES3")) {
                                strFILES3 = itemValue;
                            }
                            if (itemField.Equals("tbFILES4")) {
                                strFILES4 = itemValue;
                            }
                            if (itemField.Equals("tbFILES5")) {
                                strFILES5 = itemValue;
                            }
                        }
                    }
                    catch(Exception) {
                        strFILES1 = string.Empty;
                        strFILES2 = string.Empty;
                        strFILES3 = string.Empty;
                        strFILES4 = string.Empty;
                        strFILES5 = string.Empty;
                    }
                         
                }
               
                // Only the five known IDs return a name; any other id returns an empty string.
                if (id.Equals("tbFILES1")) {
                    fileName = strFILES1;
                }
                if (id.Equals("tbFILES2")) {
                    fileName = strFILES2;
                }
                if (id.Equals("tbFILES3")) {
                    fileName = strFILES3;
                }
                if (id.Equals("tbFILES4")) {
                    fileName = strFILES4;
                }
                if (id.Equals("tbFILES5")) {
                    fileName = strFILES5;
                }
            }
        }

        return fileName;
    }
    /// <summary>
    /// Saves the file picked in the popup's FileUpload1 into the folder from the REPAIRPath1
    /// setting and writes the saved name into the popup's ASPxTextBox1.
    /// </summary>
    protected void btnFileUpload_Click(object sender, EventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1 = FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");
        DevExpress.Web.ASPxPopupControl.ASPxPopupControl popupControl = this.FindControl<DevExpress.Web.ASPxPopupControl.ASPxPopupControl>("ASPxPopupControl1");
        // FileUpload1 and ASPxTextBox1 are searched for inside the popup control found on the
        // page.
        System.Web.UI.WebControls.FileUpload FileUpload1 = FindControl<System.Web.UI.WebControls.FileUpload>(popupControl, "FileUpload1");
        System.Web.HttpBrowserCapabilities sBrowser = Request.Browser;
        string strBrowserName = sBrowser.Browser;//瀏覽器種類

        //IE → InternetExplorer，MozillaFirefox → Firefox
        if (FileUpload1.HasFile) {
            String REPAIRPath1 = System.Web.Configuration.WebConfigurationManager.AppSettings["REPAIRPath1"];
            String ABSPath = REPAIRPath1;
            String fileName = string.Empty;
            // For Firefox and Chrome the posted name goes through Path.GetFileName; other browsers
            // use FileUpload1.FileName.
            if (strBrowserName.Equals("Firefox") || strBrowserName.Equals("Chrome")) {
                fileName = Path.GetFileName(FileUpload1.PostedFile.FileName);
            }
            else {
                fileName = FileUpload1.FileName;
            }

            // REPAIRPath1 is joined to the name directly, so it must end with a path separator. An
            // existing file of that name is kept and the new one gets a 17-digit timestamp prefix,
            // year down to milliseconds, plus an underscore.
            if (File.Exists(ABSPath + fileName)) {
                fileName = System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + fileName;  //同名檔案已存在，不覆蓋
            }
            // The final name, prefixed or not, is both the name saved and the name put into
            // ASPxTextBox1.
            FileUpload1.SaveAs(ABSPath + fileName);

            DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox1 = FindControl<DevExpress.Web.ASPxEditors.ASPxTextBox>(popupControl, "ASPxTextBox1");
            ASPxTextBox1.Text = fileName;
            showAlert("上傳成功！請記得關閉附件上傳試窗，這樣才算上傳完成。");
        }
        else {
            showAlert("請先讀取檔案。");
        }
    }

    #endregion

    #region 查詢
    /// <summary>
    /// Doubles single quotes so a value can sit inside a quoted Entity SQL literal, e.g. O'K
    /// becomes O''K; null is returned as null.
    /// </summary>
    private static string EscapeEsql(string value) {
        return value == null ? value : value.Replace("'", "''");
    }

    /// <summary>
    /// Only data rows get the hover colour; the previous background is kept in the page-level
    /// script variable defcolor and restored on mouse-out.
    /// </summary>
    protected void ASPxGridView1_HtmlRowCreated(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableRowEventArgs e) {
        if (e.RowType != DevExpress.Web.ASPxGridView.GridViewRowType.Data) return;

        //滑鼠移至時，變色
        e.Row.Attributes.Add("onmouseover", "defcolor=this.style.backgroundColor;this.style.backgroundColor='#FFBB33';");
        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=defcolor;");
    }
    /// <summary>
    /// Validates the picker range, warns when nothing matches and then sets the grid filter; the
    /// filter is applied even when the warning shows.
    /// </summary>
    protected void btnQUERY_Click(object sender, EventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        // Dates come from the picker text. TimeSpan.Days truncates toward zero, so an end one day
        // before the begin gives -1 and is rejected, while equal dates give 0 and pass.
        DateTime dateBt = System.Convert.ToDateTime(deBEGDT.Text);
        DateTime dateEd = System.Convert.ToDateTime(deENDDT.Text);
        int intValue = new TimeSpan(dateEd.Ticks - dateBt.Ticks).Days;
        if (intValue < 0) {
            // On a reversed range the end is reset to the begin and the handler stops without
            // changing the filter.
            deENDDT.Date = deBEGDT.Date;
            this.showAlert("查詢區間 日期迄天 不可小於 日期起天");
            return;
        }

        // Users tied to a store get the store list source restricted; the store used for filtering
        // still comes from the combo text below.
        string NO_STORE = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());

        if (NO_STORE.Length > 0) {
            edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", NO_STORE);
        }
        else {
            NO_STORE = mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
        }

        #region 檢查品牌、日期區間
        // The part before ';' of the combo text is the store number, e.g. 'A01;Name' gives 'A01'.
        NO_STORE = cbSTORE_NO.Text;
        string[] str = NO_STORE.Split(';');
        NO_STORE = str[0].Trim();

        //檢查日期區間
        DataView dv = new DataView();
        // sdsHQ_Repair runs with begin, end and store parameters to decide whether to show the
        // 無資料顯示 alert.
        sdsHQ_Repair.SelectParameters.Clear();
        sdsHQ_Repair.SelectParameters.Add("BEGDT", deBEGDT.Text); //起始報修日期
        sdsHQ_Repair.SelectParameters.Add("ENDDT", deENDDT.Text); //迄止報修日期
        sdsHQ_Repair.SelectParameters.Add("NO_STORE", NO_STORE); //報修門市

        dv = (DataView)sdsHQ_Repair.Select(DataSourceSelectArguments.Empty);
        if (dv.Count == 0) {
            this.showAlert("無資料顯示");
        }
        #endregion

        edsHQ_REPAIR.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'",
                                                    EscapeEsql(NO_STORE), deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));

        // Clearing focus keeps no row of the previous result selected.
        ASPxGridView1.FocusedRowIndex = -1;
    }

    /// <summary>
    /// After an insert the grid is filtered to the chosen store and today's date only, which
    /// includes the new row because RowInserting stamped CREATE_DT with the current time; the
    /// pickers keep their values.
    /// </summary>
    protected void ASPxGridView1_RowInserted(object sender, DevExpress.Web.Data.ASPxDataInsertedEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        string NO_STORE = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());

        if (NO_STORE.Length > 0) {
            edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", NO_STORE);
        }
        else {
            NO_STORE = mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
        }

        NO_STORE = cbSTORE_NO.Text;
        string[] str = NO_STORE.Split(';');
        NO_STORE = str[0].Trim();
        edsHQ_REPAIR.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'",
                                                    EscapeEsql(NO_STORE), System.DateTime.Now.ToString("yyyy-MM-dd 00:00:00"), System.DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
        ASPxGridView1.DataBind();
    }
    /// <summary>
    /// After the write, restores the store and picker-range filter and notifies recipients
    /// subscribed to 修改. The message is built from the record re-read by key, so it shows the saved
    /// values; each completion message is set only when e.Exception is null.
    /// </summary>
    protected void ASPxGridView1_RowUpdated(object sender, DevExpress.Web.Data.ASPxDataUpdatedEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();
        mainlib.lineapi api = new mainlib.lineapi();

        string NO_STORE = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());

        if (NO_STORE.Length > 0) {
            edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", NO_STORE);
        }
        else {
            NO_STORE = mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
        }

        // Recipients are matched against the store from cbSTORE_NO, not the edited row's store.
        NO_STORE = cbSTORE_NO.Text;
        string[] str = NO_STORE.Split(';');
        NO_STORE = str[0].Trim();
        // This filter uses the picker range, whereas RowInserted and RowDeleted switch to today.
        edsHQ_REPAIR.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'",
                                                    EscapeEsql(NO_STORE), deBEGDT.Date.ToString("yyyy-MM-dd 00:00:00"), deENDDT.Date.ToString("yyyy-MM-dd 23:59:59"));

        #region 發送LINE訊息

        #region 通知狀態
        List<String> HQUSER = new List<String>();
        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            dblib.LINE_clientdoc_d LINE_clientdoc_d = new dblib.LINE_clientdoc_d {
                MsgId = "",             //訊息編號
                Client_ID = "",         //LINE申請服務識別碼
                PROC_NAME = mf.ISDBNULLT(Request.QueryString["Sel"]),         //作業名稱
                PROC_TEXT = "",         //作業說明
                PROC_GROUP = "",        //作業類別
                CREATE_ID = "",         //建立者
                CREATE_DT = DateTime.Now,       //建立日期
            };
            var q = (from a in db.LINE_clientdoc_d
                     where a.PROC_NAME == LINE_clientdoc_d.PROC_NAME
                     select a);
            foreach (dblib.LINE_clientdoc_d aa in q) {
                LINE_clientdoc_d.MsgId = mf.ISDBNULLT(aa.MsgId);
                LINE_clientdoc_d.Client_ID = mf.ISDBNULLT(aa.Client_ID);
                LINE_clientdoc_d.PROC_NAME = mf.ISDBNULLT(aa.PROC_NAME);
                LINE_clientdoc_d.PROC_TEXT = mf.ISDBNULLT(aa.PROC_TEXT);
                LINE_clientdoc_d.PROC_GROUP = mf.ISDBNULLT(aa.PROC_GROUP);
                LINE_clientdoc_d.CREATE_ID = mf.ISDBNULLT(aa.CREATE_ID);
                LINE_clientdoc_d.CREATE_DT = Convert.ToDateTime(aa.CREATE_DT);

                if (LINE_clientdoc_d.PROC_GROUP.Length > 0) {
                    string[] arrPROC_GROUP = LINE_clientdoc_d.PROC_GROUP.Split(',');
                    foreach (string PROC_GROUP in arrPROC_GROUP) {
                        // Only PROC_GROUP entries equal to 修改 subscribe to edits.
                        if (PROC_GROUP.Equals("修改")) {
                            HQUSER.Add(LINE_clientdoc_d.Client_ID);
                        }
                    }
                }
            }
        }

        // Without subscribers the plain 異動完成。 message is set, provided the update raised no
        // exception.
        if (HQUSER.Count == 0) {
            if (e.Exception == null)
                (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = "異動完成。";
            return;
        }

        List<String> USERDAT = new List<String>();
        Int32 USERDAT_I = 0;
        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            try {
                for (USERDAT_I = 0; USERDAT_I < HQUSER.Count; USERDAT_I++) {
                    dblib.SYS_userdat sysdat = new dblib.SYS_userdat {
                        MsgId = "",         //訊息編號
                        USER_ID = "",       //使用者帳號
                        USER_PASSWD = "",    //登入密碼
                        USER_NAME = "",     //登入名稱
                        USER_DEPT = "",     //所屬部門
                        USER_MEMO = "",     //主管備註
                        USER_PREM = Convert.ToInt16(CONST_L1),     //最高權限, 目前分為:[1]一般使用者 [2]關鍵字 [3]試算報表
                        CREATE_ID = "",     //建立者
                        CREATE_DT = DateTime.Now,       //建立日期
                        NO_STORE = "",      //所屬編號
                        CANCEL = "",        //註銷 [Y]已經註銷 [N]沒有註銷             
                        TEL1 = "",          //組統電話
                        TEL2 = "",          //行動電話
                        EMAIL = "",         //電子郵件
                        IMG = "",           //頭貼相片
                        Client_ID = "",     //LINE申請服務識別碼
                    };
                    var q = (from a in db.SYS_userdat
                             where a.CANCEL == "N"
                             select a);
                    foreach (dblib.SYS_userdat aa in q) {
                        sysdat.MsgId = mf.ISDBNULLT(aa.MsgId);
                        sysdat.USER_ID = mf.ISDBNULLT(aa.USER_ID);
                        sysdat.USER_PASSWD = mf.ISDBNULLT(aa.USER_PASSWD);
                        sysdat.USER_NAME = mf.ISDBNULLT(aa.USER_NAME);
                        sysdat.USER_DEPT = mf.ISDBNULLT(aa.USER_DEPT);
                        sysdat.USER_MEMO = mf.ISDBNULLT(aa.USER_MEMO);
                        sysdat.USER_PREM = Convert.ToInt16(aa.USER_PREM);
                        sysdat.CREATE_ID = mf.ISDBNULLT(aa.CREATE_ID);
                        sysdat.CREATE_DT = Convert.ToDateTime(aa.CREATE_DT);
                        sysdat.NO_STORE = mf.ISDBNULLT(aa.NO_STORE);
                        sysdat.CANCEL = mf.ISDBNULLT(aa.CANCEL);
                        sysdat.TEL1 = mf.ISDBNULLT(aa.TEL1);
                        sysdat.TEL2 = mf.ISDBNULLT(aa.TEL2);
                        sysdat.EMAIL = mf.ISDBNULLT(aa.EMAIL);
                        sysdat.IMG = mf.ISDBNULLT(aa.IMG);
                        sysdat.Client_ID = mf.ISDBNULLT(aa.Client_ID);

                        string[] arrClient_ID = sysdat.Client_ID.Split(',');
                        foreach (string cs in arrClient_ID) {
                            if (cs.Equals(HQUSER[USERDAT_I]) && sysdat.NO_STORE.Equals(NO_STORE)) {
                                string strPUSER = string.Format("{0},{1},", HQUSER[USERDAT_I], sysdat.USER_ID);
                                USERDAT.Add(strPUSER);
                            }
                        }
                    }
                }
            }
            finally { }
        }
        #endregion

        if (USERDAT.Count == 0) {
            if (e.Exception == null)
                (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = "異動完成。";
            return;
        }

        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            try {
                dblib.HQ_Repair HQ_Repair = new dblib.HQ_Repair();

                // The key from e.Keys selects the updated record; a matching row sets chkHQ_Repair
                // to true.
                HQ_Repair.MsgId = e.Keys["MsgId"].ToString();
                Boolean chkHQ_Repair = false;

                try {
                    var q = (from a in db.HQ_Repair
                             where a.MsgId == HQ_Repair.MsgId
                             select a);
                    foreach (dblib.HQ_Repair aa in q) {
                        HQ_Repair.MsgId = mf.ISDBNULLT(aa.MsgId);
                        HQ_Repair.RP_UID = mf.ISDBNULLT(aa.RP_UID);
                        HQ_Repair.RP_STATUS = mf.ISDBNULLT(aa.RP_STATUS);
                        HQ_Repair.NO_STORE = mf.ISDBNULLT(aa.NO_STORE);
                        HQ_Repair.RP_CONTENT = mf.ISDBNULLT(aa.RP_CONTENT);
                        HQ_Repair.RP_DESC = mf.ISDBNULLT(aa.RP_DESC);

                        HQ_Repair.RP_FACTORY = mf.ISDBNULLT(aa.RP_FACTORY);
                        // RP_EXPIRY and CREATE_DT are copied as read, while the string fields pass
                        // through mf.ISDBNULLT.
                        HQ_Repair.RP_EXPIRY = aa.RP_EXPIRY;
                        HQ_Repair.RP_TYPE = mf.ISDBNULLT(aa.RP_TYPE);
                        HQ_Repair.FILES = mf.ISDBNULLT(aa.FILES);

                        HQ_Repair.CREATE_ID = mf.ISDBNULLT(aa.CREATE_ID);
                        HQ_Repair.CREATE_DT = aa.CREATE_DT;

                        chkHQ_Repair = true;
                    }
                }
                catch (Exception ex) {
                    // An exception from the query is caught and discarded, so the flag keeps the
                    // value it had when the exception occurred.
                    ex.ToString();
                }

                // Without a re-read record the client gets a lookup-failure message instead of any
                // sending.
                if (chkHQ_Repair) { 
                    #region 發送LINE訊息
                    List<String> list = new List<String>();
                    Int32 Success_Number = 0, Failure_number = 0;
                    string MEMOINFO = string.Empty;

                    dblib.cSYS_PROCDAT cSYS_PROCDAT = new dblib.cSYS_PROCDAT();
                    cSYS_PROCDAT = mf.GetProcText(mf.ISDBNULLT(Request.QueryString["Sel"]));
                    if (cSYS_PROCDAT.PROC_TEXT.Length > 0) MEMOINFO = string.Format("{0}", cSYS_PROCDAT.PROC_TEXT);
                    else MEMOINFO = "HQ_Repair";

                    string NO_STORENAME = string.Empty;
                    dblib.cPOS_NM_STORE cPOS_NM_STORE = new dblib.cPOS_NM_STORE();
                    cPOS_NM_STORE.MsgId = "";
                    cPOS_NM_STORE.NO_STORE = HQ_Repair.NO_STORE;
                    cPOS_NM_STORE.NM_STORE = "";
                    cPOS_NM_STORE.KEY_TEXT = "";
                    cPOS_NM_STORE = mf.GetPOS_NM_STORE(cPOS_NM_STORE);
                    NO_STORENAME = cPOS_NM_STORE.NM_STORE;

                    string PROC_GROUP = mf.GetRP_TYPE(HQ_Repair.RP_TYPE);

                    string PageAddr = System.Web.Configuration.WebConfigurationManager.AppSettings["PageAddr"];


                    string strMsg = string.Empty;
                    strMsg += System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "通報作業", MEMOINFO) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修編號", HQ_Repair.RP_UID) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修門市", NO_STORENAME) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修日期", HQ_Repair.CREATE_DT) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修狀態", HQ_Repair.RP_STATUS) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修問題", HQ_Repair.RP_CONTENT) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修期限", HQ_Repair.RP_EXPIRY) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "問題分類", PROC_GROUP) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修人", HQ_Repair.CREATE_ID) + System.Environment.NewLine;
                    strMsg += string.Format("({0})", "單據修改") + System.Environment.NewLine;

                    string MEMOINFO2 = string.Empty;
                    // Same sending loop as on insert: one message per USERDAT entry that has a
                    // token row.
                    for (Int32 j = 0; j < USERDAT.Count; j++) {
                        string[] item = USERDAT[j].Split(',');

                        string strClient_ID = item[0];
                        string strUSER_ID = item[1];
                        //查詢欄位：LineNotify、使用者帳號：strUSER_ID
                        dblib.LineNotify LineNotify = new dblib.LineNotify();
                        LineNotify.access_token = "";            //權杖
                        LineNotify.authorize_code = "";          //驗證碼
                        LineNotify.Client_ID = strClient_ID;     //LINE申請服務識別碼
                        LineNotify.CREATE_ID = strUSER_ID;       //建立者
                        LineNotify.CREATE_DT = DateTime.Now;   //建立日期
                        Int32 LineNOTIFY_result = 0;
                        var p = (from b in db.LineNotify
                                 where b.Client_ID == LineNotify.Client_ID &&
                                          b.CREATE_ID == LineNotify.CREATE_ID
                                 select b);
                        foreach (var bb in p) {
                            LineNotify.access_token = mf.ISDBNULLT(bb.access_token);
                            LineNotify.authorize_code = mf.ISDBNULLT(bb.authorize_code);
                            LineNotify.Client_ID = mf.ISDBNULLT(bb.Client_ID);
                            LineNotify.CREATE_ID = mf.ISDBNULLT(bb.CREATE_ID);
                            LineNotify.CREATE_DT = Convert.ToDateTime(bb.CREATE_DT);

                            LineNOTIFY_result += 1;
                        }
                        if (LineNOTIFY_result > 0) {
                            string result = api.Notification(LineNotify.access_token, strMsg);   //發送訊息
                            if (result.Length > 0) {
                                list.Add(result);
                                Failure_number += 1;
                            }
                            else {
                                Success_Number += 1;
                            }

                            MEMOINFO2 += string.Format("{0},{1},{2},", LineNotify.Client_ID, LineNotify.CREATE_ID, LineNotify.access_token) + System.Environment.NewLine;
                        }
                    }

                    if (list.Count == 0) {
                        String todoItem = "";
                        todoItem += String.Format("異動完成，LINE發送訊息<{0}>。", String.Format("發送完成，成功 {0} 筆，失敗 {1} 筆。", Success_Number, Failure_number)) + System.Environment.NewLine;
                        // The summary reaches the client only when the update itself raised no
                        // exception.
                        if (e.Exception == null)
                            (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = todoItem;
                    }
                    else {
                        String todoItem = "";
                        todoItem += String.Format("異動完成，LINE發送訊息<{0}>。", String.Format("發送完成，成功 {0} 筆，失敗 {1} 筆。", Success_Number, Failure_number)) + System.Environment.NewLine;
                        for (Int32 j = 0; j < list.Count; j++) {
                            todoItem += list[j] + System.Environment.NewLine;
                        }

                        if (e.Exception == null)
                            (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = todoItem;
                    }
                    #endregion 發送LINE訊息
                }
                else if (e.Exception == null) 
                    (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = String.Format("異動完成，LINE發送訊息<{0}>。", "發送失敗，請修資料查詢錯誤。");
            }
            finally { }
        }
        #endregion 發送LINE訊息
    }
    /// <summary>
    /// Marks overdue requests in red with a tooltip, only for status 提出 or 處理中. TimeSpan.Days
    /// truncates toward zero: an expiry at 00:00 of yesterday's date with the clock at 10:00 today
    /// gives -34 hours, Days -1, so the row turns red; an expiry at 00:00 today gives -10 hours,
    /// Days 0, and no mark.
    /// </summary>
    protected void ASPxGridView1_HtmlRowPrepared(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableRowEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1 = (DevExpress.Web.ASPxGridView.ASPxGridView)sender;
        if (ASPxGridView1 != null && e.RowType == DevExpress.Web.ASPxGridView.GridViewRowType.Data) {
            DateTime RP_EXPIRYToDay = DateTime.Now;
            DateTime RP_EXPIRY = Convert.ToDateTime(ASPxGridView1.GetRowValuesByKeyValue(e.KeyValue, "RP_EXPIRY"));
            string RP_STATUS = mf.ISDBNULLT(ASPxGridView1.GetRowValuesByKeyValue(e.KeyValue, "RP_STATUS"));
            int intRP_EXPIRY = new TimeSpan(RP_EXPIRY.Ticks - RP_EXPIRYToDay.Ticks).Days;
            if (intRP_EXPIRY < 0) {
                if (RP_STATUS.Equals("提出") || RP_STATUS.Equals("處理中")) {
                    e.Row.ForeColor = System.Drawing.Color.Red;
                    e.Row.ToolTip = "已經過了維修期限";
                }
            }
        }
    }
    /// <summary>
    /// Runs before the delete, so the record still exists: its store chooses the recipients
    /// subscribed to 刪除 and its re-read values fill the message. The handler does not cancel the
    /// delete, whatever the sending result.
    /// </summary>
    protected void ASPxGridView1_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();
        mainlib.lineapi api = new mainlib.lineapi();

        DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1 = FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");
        dblib.HQ_Repair HQ_Repair = new dblib.HQ_Repair { };
        // The row's store is read from the grid by its MsgId key; recipients must belong to this
        // store.
        HQ_Repair.NO_STORE = ASPxGridView1.GetRowValuesByKeyValue(e.Keys["MsgId"], new string[] { "NO_STORE" }).ToString();

        #region 發送LINE訊息
        #region 通知狀態
        List<String> HQUSER = new List<String>();
        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            dblib.LINE_clientdoc_d LINE_clientdoc_d = new dblib.LINE_clientdoc_d {
                MsgId = "",             //訊息編號
                Client_ID = "",         //LINE申請服務識別碼
                PROC_NAME = mf.ISDBNULLT(Request.QueryString["Sel"]),         //作業名稱
                PROC_TEXT = "",         //作業說明
                PROC_GROUP = "",        //作業類別
                CREATE_ID = "",         //建立者
                CREATE_DT = DateTime.Now,       //建立日期
            };
            var q = (from a in db.LINE_clientdoc_d
                     where a.PROC_NAME == LINE_clientdoc_d.PROC_NAME
                     select a);
            foreach (dblib.LINE_clientdoc_d aa in q) {
                LINE_clientdoc_d.MsgId = mf.ISDBNULLT(aa.MsgId);
                LINE_clientdoc_d.Client_ID = mf.ISDBNULLT(aa.Client_ID);
                LINE_clientdoc_d.PROC_NAME = mf.ISDBNULLT(aa.PROC_NAME);
                LINE_clientdoc_d.PROC_TEXT = mf.ISDBNULLT(aa.PROC_TEXT);
                LINE_clientdoc_d.PROC_GROUP = mf.ISDBNULLT(aa.PROC_GROUP);
                LINE_clientdoc_d.CREATE_ID = mf.ISDBNULLT(aa.CREATE_ID);
                LINE_clientdoc_d.CREATE_DT = Convert.ToDateTime(aa.CREATE_DT);

                if (LINE_clientdoc_d.PROC_GROUP.Length > 0) {
                    string[] arrPROC_GROUP = LINE_clientdoc_d.PROC_GROUP.Split(',');
                    foreach (string PROC_GROUP in arrPROC_GROUP) {
                        // Only PROC_GROUP entries equal to 刪除 subscribe to deletions.
                        if (PROC_GROUP.Equals("刪除")) {
                            HQUSER.Add(LINE_clientdoc_d.Client_ID);
                        }
                    }
                }
            }
        }

        // Without subscribers the plain 刪除完成。 message is set and nothing else is read.
        if (HQUSER.Count == 0) {
            (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = "刪除完成。";
            return;
        }

        List<String> USERDAT = new List<String>();
        Int32 USERDAT_I = 0;
        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            try {
                for (USERDAT_I = 0; USERDAT_I < HQUSER.Count; USERDAT_I++) {
                    dblib.SYS_userdat sysdat = new dblib.SYS_userdat {
                        MsgId = "",         //訊息編號
                        USER_ID = "",       //使用者帳號
                        USER_PASSWD = "",    //登入密碼
                        USER_NAME = "",     //登入名稱
                        USER_DEPT = "",     //所屬部門
                        USER_MEMO = "",     //主管備註
                        USER_PREM = Convert.ToInt16(CONST_L1),     //最高權限, 目前分為:[1]一般使用者 [2]關鍵字 [3]試算報表
                        CREATE_ID = "",     //建立者
                        CREATE_DT = DateTime.Now,       //建立日期
                        NO_STORE = "",      //所屬編號
                        CANCEL = "",        //註銷 [Y]已經註銷 [N]沒有註銷             
                        TEL1 = "",          //組統電話
                        TEL2 = "",          //行動電話
                        EMAIL = "",         //電子郵件
                        IMG = "",           //頭貼相片
                        Client_ID = "",     //LINE申請服務識別碼
                    };
                    var q = (from a in db.SYS_userdat
                             where a.CANCEL == "N"
                             select a);
                    foreach (dblib.SYS_userdat aa in q) {
                        sysdat.MsgId = mf.ISDBNULLT(aa.MsgId);
                        sysdat.USER_ID = mf.ISDBNULLT(aa.USER_ID);
                        sysdat.USER_PASSWD = mf.ISDBNULLT(aa.USER_PASSWD);
                        sysdat.USER_NAME = mf.ISDBNULLT(aa.USER_NAME);
                        sysdat.USER_DEPT = mf.ISDBNULLT(aa.USER_DEPT);
                        sysdat.USER_MEMO = mf.ISDBNULLT(aa.USER_MEMO);
                        sysdat.USER_PREM = Convert.ToInt16(aa.USER_PREM);
                        sysdat.CREATE_ID = mf.ISDBNULLT(aa.CREATE_ID);
                        sysdat.CREATE_DT = Convert.ToDateTime(aa.CREATE_DT);
                        sysdat.NO_STORE = mf.ISDBNULLT(aa.NO_STORE);
                        sysdat.CANCEL = mf.ISDBNULLT(aa.CANCEL);
                        sysdat.TEL1 = mf.ISDBNULLT(aa.TEL1);
                        sysdat.TEL2 = mf.ISDBNULLT(aa.TEL2);
                        sysdat.EMAIL = mf.ISDBNULLT(aa.EMAIL);
                        sysdat.IMG = mf.ISDBNULLT(aa.IMG);
                        sysdat.Client_ID = mf.ISDBNULLT(aa.Client_ID);

                        string[] arrClient_ID = sysdat.Client_ID.Split(',');
                        foreach (string cs in arrClient_ID) {
                            if (cs.Equals(HQUSER[USERDAT_I]) && sysdat.NO_STORE.Equals(HQ_Repair.NO_STORE)) {
                                string strPUSER = string.Format("{0},{1},", HQUSER[USERDAT_I], sysdat.USER_ID);
                                USERDAT.Add(strPUSER);
                            }
                        }
                    }
                }
            }
            finally { }
        }
        #endregion

        if (USERDAT.Count == 0) {
            (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = "刪除完成。";
            return;
        }

        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            try {
                dblib.HQ_Repair sHQ_Repair = new dblib.HQ_Repair();

                // The record is read by key before it is removed; the flag shows whether it was
                // found.
                sHQ_Repair.MsgId = e.Keys["MsgId"].ToString();
                Boolean chkHQ_Repair = false;

                try {
                    var q = (from a in db.HQ_Repair
                             where a.MsgId == sHQ_Repair.MsgId
                             select a);
                    foreach (dblib.HQ_Repair aa in q) {
                        sHQ_Repair.MsgId = mf.ISDBNULLT(aa.MsgId);
                        sHQ_Repair.RP_UID = mf.ISDBNULLT(aa.RP_UID);
                        sHQ_Repair.RP_STATUS = mf.ISDBNULLT(aa.RP_STATUS);
                        sHQ_Repair.NO_STORE = mf.ISDBNULLT(aa.NO_STORE);
                        sHQ_Repair.RP_CONTENT = mf.ISDBNULLT(aa.RP_CONTENT);
                        sHQ_Repair.RP_DESC = mf.ISDBNULLT(aa.RP_DESC);

                        sHQ_Repair.RP_FACTORY = mf.ISDBNULLT(aa.RP_FACTORY);
                        sHQ_Repair.RP_EXPIRY = aa.RP_EXPIRY;
                        sHQ_Repair.RP_TYPE = mf.ISDBNULLT(aa.RP_TYPE);
                        sHQ_Repair.FILES = mf.ISDBNULLT(aa.FILES);

                        sHQ_Repair.CREATE_ID = mf.ISDBNULLT(aa.CREATE_ID);
                        sHQ_Repair.CREATE_DT = aa.CREATE_DT;

                        chkHQ_Repair = true;
                    }
                }
                catch (Exception ex) {
                    // An exception from the query is caught and discarded, leaving the flag as it
                    // was when the exception occurred.
                    ex.ToString();
                }

                if (chkHQ_Repair) {
                    #region 發送LINE訊息
                    List<String> list = new List<String>();
                    Int32 Success_Number = 0, Failure_number = 0;
                    string MEMOINFO = string.Empty;

                    dblib.cSYS_PROCDAT cSYS_PROCDAT = new dblib.cSYS_PROCDAT();
                    cSYS_PROCDAT = mf.GetProcText(mf.ISDBNULLT(Request.QueryString["Sel"]));
                    if (cSYS_PROCDAT.PROC_TEXT.Length > 0) MEMOINFO = string.Format("{0}", cSYS_PROCDAT.PROC_TEXT);
                    else MEMOINFO = "HQ_Repair";

                    string NO_STORENAME = string.Empty;
                    dblib.cPOS_NM_STORE cPOS_NM_STORE = new dblib.cPOS_NM_STORE();
                    cPOS_NM_STORE.MsgId = "";
                    cPOS_NM_STORE.NO_STORE = sHQ_Repair.NO_STORE;
                    cPOS_NM_STORE.NM_STORE = "";
                    cPOS_NM_STORE.KEY_TEXT = "";
                    cPOS_NM_STORE = mf.GetPOS_NM_STORE(cPOS_NM_STORE);
                    NO_STORENAME = cPOS_NM_STORE.NM_STORE;

                    string PROC_GROUP = mf.GetRP_TYPE(sHQ_Repair.RP_TYPE);

                    string PageAddr = System.Web.Configuration.WebConfigurationManager.AppSettings["PageAddr"];


                    string strMsg = string.Empty;
                    strMsg += System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "通報作業", MEMOINFO) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修編號", sHQ_Repair.RP_UID) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修門市", NO_STORENAME) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修日期", sHQ_Repair.CREATE_DT) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修狀態", sHQ_Repair.RP_STATUS) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修問題", sHQ_Repair.RP_CONTENT) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修期限", sHQ_Repair.RP_EXPIRY) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "問題分類", PROC_GROUP) + System.Environment.NewLine;
                    strMsg += string.Format("【{0}】{1}", "報修人", sHQ_Repair.CREATE_ID) + System.Environment.NewLine;
                    strMsg += string.Format("({0})", "單據刪除") + System.Environment.NewLine;


                    string MEMOINFO2 = string.Empty;
                    // One message per USERDAT entry that has a token row, counted as on insert.
                    for (Int32 j = 0; j < USERDAT.Count; j++) {
                        string[] item = USERDAT[j].Split(',');

                        string strClient_ID = item[0];
                        string strUSER_ID = item[1];
                        //查詢欄位：LineNotify、使用者帳號：strUSER_ID
                        dblib.LineNotify LineNotify = new dblib.LineNotify();
                        LineNotify.access_token = "";            //權杖
                        LineNotify.authorize_code = "";          //驗證碼
                        LineNotify.Client_ID = strClient_ID;     //LINE申請服務識別碼
                        LineNotify.CREATE_ID = strUSER_ID;       //建立者
                        LineNotify.CREATE_DT = DateTime.Now;   //建立日期
                        Int32 LineNOTIFY_result = 0;
                        var p = (from b in db.LineNotify
                                 where b.Client_ID == LineNotify.Client_ID &&
                                          b.CREATE_ID == LineNotify.CREATE_ID
                                 select b);
                        foreach (var bb in p) {
                            LineNotify.access_token = mf.ISDBNULLT(bb.access_token);
                            LineNotify.authorize_code = mf.ISDBNULLT(bb.authorize_code);
                            LineNotify.Client_ID = mf.ISDBNULLT(bb.Client_ID);
                            LineNotify.CREATE_ID = mf.ISDBNULLT(bb.CREATE_ID);
                            LineNotify.CREATE_DT = Convert.ToDateTime(bb.CREATE_DT);

                            LineNOTIFY_result += 1;
                        }
                        if (LineNOTIFY_result > 0) {
                            string result = api.Notification(LineNotify.access_token, strMsg);   //發送訊息
                            if (result.Length > 0) {
                                list.Add(result);
                                Failure_number += 1;
                            }
                            else {
                                Success_Number += 1;
                            }

                            MEMOINFO2 += string.Format("{0},{1},{2},", LineNotify.Client_ID, LineNotify.CREATE_ID, LineNotify.access_token) + System.Environment.NewLine;
                        }
                    }

                    if (list.Count == 0) {
                        String todoItem = "";
                        todoItem += String.Format("刪除完成，LINE發送訊息<{0}>。", String.Format("發送完成，成功 {0} 筆，失敗 {1} 筆。", Success_Number, Failure_number)) + System.Environment.NewLine;
                        (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = todoItem;
                    }
                    else {
                        String todoItem = "";
                        todoItem += String.Format("刪除完成，LINE發送訊息<{0}>。", String.Format("發送完成，成功 {0} 筆，失敗 {1} 筆。", Success_Number, Failure_number)) + System.Environment.NewLine;
                        for (Int32 j = 0; j < list.Count; j++) {
                            todoItem += list[j] + System.Environment.NewLine;
                        }
                        (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = todoItem;
                    }
                    #endregion 發送LINE訊息
                }
                else
                    (sender as DevExpress.Web.ASPxGridView.ASPxGridView).JSProperties["cpUpdatedMessage"] = String.Format("刪除完成，LINE發送訊息<{0}>。", "發送失敗，請修資料查詢錯誤。");
            }
            finally { }
        }
        #endregion 發送LINE訊息
    }
    /// <summary>
    /// Like RowInserted, filters the grid to the chosen store and today's date only, then rebinds.
    /// </summary>
    protected void ASPxGridView1_RowDeleted(object sender, DevExpress.Web.Data.ASPxDataDeletedEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        string NO_STORE = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());

        if (NO_STORE.Length > 0) {
            edsPOS_storedat.Where = string.Format("it.NO_STORE = '{0}'", NO_STORE);
        }
        else {
            NO_STORE = mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
        }

        NO_STORE = cbSTORE_NO.Text;
        string[] str = NO_STORE.Split(';');
        NO_STORE = str[0].Trim();
        edsHQ_REPAIR.Where = string.Format("it.NO_STORE = '{0}' and it.CREATE_DT >= datetime'{1}' and it.CREATE_DT <= datetime'{2}'",
                                                    EscapeEsql(NO_STORE), System.DateTime.Now.ToString("yyyy-MM-dd 00:00:00"), System.DateTime.Now.ToString("yyyy-MM-dd 23:59:59"));
        ASPxGridView1.DataBind();

    }
    #endregion

    #region 匯出
    /// <summary>
    /// Sends the grid through ASPxGridViewExporter1 as an XLS file named after the process text for
    /// Sel; with empty process text the name stays empty.
    /// </summary>
    protected void btnEXPORT_Click(object sender, EventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        string Filename = string.Empty;
        dblib.cSYS_PROCDAT cSYS_PROCDAT = new dblib.cSYS_PROCDAT();
        cSYS_PROCDAT = mf.GetProcText(mf.ISDBNULLT(Request.QueryString["Sel"]));
        if (cSYS_PROCDAT.PROC_TEXT.Length > 0) Filename = string.Format("{0}", cSYS_PROCDAT.PROC_TEXT);

        ASPxGridViewExporter1.WriteXlsToResponse(Filename, false);
    }
    /// <summary>
    /// During export, replaces the FILES JSON with the same attachment count the grid shows, e.g. 有
    /// 2 個附件, or an empty cell when all names are empty or the JSON is invalid.
    /// </summary>
    protected void ASPxGridViewExporter1_RenderBrick(object sender, DevExpress.Web.ASPxGridView.Export.ASPxGridViewExportRenderingEventArgs e) {
        mainlib.mainfunc mf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.GridViewDataColumn gridViewDataColumn = e.Column as DevExpress.Web.ASPxGridView.GridViewDataColumn;
        if (e.RowType == DevExpress.Web.ASPxGridView.GridViewRowType.Data && gridViewDataColumn != null) {
            //訊息檔案
            if (gridViewDataColumn != null && gridViewDataColumn.FieldName == "FILES") {
                string FILES = mf.ISDBNULLT(e.GetValue("FILES"));
                string ShowFILES = string.Empty;
                Int32 ShowFILES_I = 0;
                if (FILES.Length > 0) {
                    try {
                        JObject values = JObject.Parse(FILES);
                        string[] itemFields = values.Properties().Select(item => item.Name).ToArray();
                        string[] itemValues = values.Properties().Select(item => item.Value.ToString()).ToArray();

                        if (values.Count > 0) {
                            for (int i = 0; i < values.Count; i++) {
                                string itemField = itemFields[i];
                                string itemValue = itemValues[i].Replace("\"", "");
                                ShowFILES += itemValue;

                                if (itemValue.Length > 0) ShowFILES_I += 1;
                            }
                        }
                    }
                    catch (Exception) { ShowFILES = ""; }
                }

                if (ShowFILES.Length == 0) {
                    e.Text = "";
                }
                else {
                    e.Text = string.Format("有 {0} 個附件", ShowFILES_I);
                }
            }
        }
    }

    #endregion
}
