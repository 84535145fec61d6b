/*
 * Drives the HQ_Repair grid as store user store1 or head office user hq. Each test opens grid
 * commands (NEW, EDIT|n, DELETE|n, EXPAND|n), posts editor fields with an UPDATE callback, then
 * checks the table through Db and the notification through Db.LineSince. The constructor calls
 * Db.Repairs, so each test starts from R1–R4. Row index 0 is R1 and row 1 is R2, because that is
 * the order of this month's list.
 */
using System;
using System.Collections.Generic;
using Xunit;

// 格線的新增、檢查、修改、刪除與 LINE 通知
public class EditTests {
    /// <summary>
    /// Prefix of the posted names of editors inside the grid's edit form.
    /// </summary>
    const string Form = "ASPxGridView1$";

    public EditTests() {
        Db.Repairs();
    }

    [Fact]
    public void Add_SavesRowAndSendsLine() {
        // The defaults checked next come from store1's store S001, and the status is locked at 提出.
        Browser b = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("NEW");
        Assert.Equal("S001", b.Selected("cbNO_STORE"));
        Assert.Equal("提出", b.Selected("cbRP_STATUS"));
        Assert.Contains("disabled", b.Tag("cbRP_STATUS"));
        Assert.Equal("大同", b.Selected("cbRP_FACTORY"));
        Assert.Equal("A01", b.Selected("cbRP_TYPE"));
        Assert.Contains("readonly", b.Tag("DXEditor_RP_UID"));
        Assert.Contains("background-color:LightGrey", b.Tag("DXEditor_CREATE_ID"));
        // The expiry input's min is today, which matches the server rejecting earlier dates for
        // store users.
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), Browser.Attr(b.Tag("DXEditor_RP_EXPIRY"), "min"));

        string line = Db.LineSince(() => b.Post(new Dictionary<string, string> {
            { Form + "DXEditor_RP_CONTENT", "燈不亮" }, { Form + "DXEditor_RP_EXPIRY", DateTime.Today.AddDays(3).ToString("yyyy-MM-dd") },
            { Form + "edit_RP_TYPE$cbRP_TYPE", "A02" }, { Form + "edit_FILES$tbFILES1", "x.jpg" } }, "ASPxGridView1", "UPDATE"));
        // The seeded rows use other numbers, so the first number issued today is the date plus
        // 0001; for date yyyyMMdd it is yyyyMMdd0001.
        string uid = DateTime.Today.ToString("yyyyMMdd") + "0001";
        Assert.Equal("台北店長", Db.Value("select CREATE_ID from dbo.HQ_Repair where RP_UID=@p0 and RP_TYPE='A02' and NO_STORE='S001'", uid));
        // FILES is saved as JSON with all five tbFILES keys, and the unfilled ones are empty.
        Assert.Equal("{\"tbFILES1\":\"x.jpg\",\"tbFILES2\":\"\",\"tbFILES3\":\"\",\"tbFILES4\":\"\",\"tbFILES5\":\"\"}", Db.Value("select FILES from dbo.HQ_Repair where RP_UID=@p0", uid));
        // TOKEN-STORE1 is store1's token in dbo.LineNotify, so its presence shows which token the
        // message went to.
        Assert.Contains("TOKEN-STORE1", line);
        Assert.Contains("【報修編號】" + uid, line);
        Assert.Contains("【報修門市】台北門市", line);
        Assert.Contains("(單據新增)", line);
        Assert.Contains("新增完成，LINE發送訊息<發送完成，成功 1 筆，失敗 0 筆。>。", b.Alerts);
        Assert.Contains(uid, b.Rows);
    }

    [Fact]
    public void Add_NobodyFollowsStore() {
        // hq picks store S002. The test then expects no LINE output and an alert without the LINE
        // summary.
        Browser b = Browser.Login("hq", "hq123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("NEW");
        string line = Db.LineSince(() => b.Post(new Dictionary<string, string> {
            { Form + "edit_NO_STORE$cbNO_STORE", "S002" }, { Form + "DXEditor_RP_CONTENT", "門壞了" },
            { Form + "DXEditor_RP_EXPIRY", DateTime.Today.ToString("yyyy-MM-dd") } }, "ASPxGridView1", "UPDATE"));
        Assert.Equal("", line);
        Assert.Contains("新增完成。", b.Alerts);
        // Compared as a long because count(*) comes back as a 64-bit value.
        Assert.Equal(1L, Db.Value("select count(*) from dbo.HQ_Repair where NO_STORE='S002' and RP_CONTENT='門壞了'"));
    }

    [Fact]
    public void Delete_LineRefusedIsCountedAndListed() {
        // An empty token makes the notification fail with 401, as LibTests shows. The finally
        // restores the token because Repairs does not reset dbo.LineNotify and other tests expect
        // TOKEN-STORE1.
        Db.Exec("update dbo.LineNotify set access_token='' where CREATE_ID='store1'");
        try {
            Browser b = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("DELETE|0");
            Assert.Contains("刪除完成，LINE發送訊息<發送完成，成功 0 筆，失敗 1 筆。>。", b.Alerts);
            Assert.Contains("Invalid access token", b.Alerts);
        }
        finally {
            Db.Exec("update dbo.LineNotify set access_token='TOKEN-STORE1' where CREATE_ID='store1'");
        }
    }

    [Fact]
    public void Add_MissingFieldsKeepsFormOpen() {
        Browser b = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("NEW");
        // Only RP_DESC is sent, so both required fields are reported and the typed value stays in
        // the open form.
        b.Post(new Dictionary<string, string> { { Form + "DXEditor_RP_DESC", "說明" } }, "ASPxGridView1", "UPDATE");
        Assert.Contains("新增錯誤(報修問題)(維修期限) 請輸入報修問題 請輸入維修期限", b.Html);
        Assert.Contains("value=\"說明\"", b.Tag("DXEditor_RP_DESC"));
        //門市人員的維修期限不可早於今天
        b.Post(new Dictionary<string, string> {
            { Form + "DXEditor_RP_CONTENT", "燈不亮" }, { Form + "DXEditor_RP_EXPIRY", DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") } }, "ASPxGridView1", "UPDATE");
        Assert.Contains("新增錯誤(維修期限) 請輸入維修期限", b.Html);
        // Four rows means neither rejected post inserted anything.
        Assert.Equal(4L, Db.Value("select count(*) from dbo.HQ_Repair"));
    }

    [Fact]
    public void Edit_UpdatesRowAndSendsLine() {
        // EDIT|0 opens R1, with its first attachment and with store and status locked.
        Browser b = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("EDIT|0");
        Assert.Equal("a.jpg", Browser.Attr(b.Tag("tbFILES1"), "value"));
        Assert.Contains("disabled", b.Tag("cbNO_STORE"));
        Assert.Contains("disabled", b.Tag("cbRP_STATUS"));

        string line = Db.LineSince(() => b.Post(new Dictionary<string, string> {
            { Form + "DXEditor_RP_DESC", "已派員" }, { Form + "DXEditor_RP_EXPIRY", DateTime.Today.ToString("yyyy-MM-dd") } }, "ASPxGridView1", "UPDATE"));
        Assert.Equal("已派員", Db.Value("select RP_DESC from dbo.HQ_Repair where MsgId='R1'"));
        // CREATE_DT keeps its seeded 08:00 today after an edit.
        Assert.Equal(DateTime.Today.AddHours(8), Db.Value("select CREATE_DT from dbo.HQ_Repair where MsgId='R1'"));
        Assert.Contains("【報修編號】100000000001", line);
        Assert.Contains("(單據修改)", line);
        Assert.Contains("異動完成，LINE發送訊息<發送完成，成功 1 筆，失敗 0 筆。>。", b.Alerts);
    }

    [Fact]
    public void Edit_AnotherRowFocusedKeepsEditedRow() {
        //修改 R1 時展開 R2 (焦點列換成 R2)，表單與通知仍是 R1
        Browser b = Browser.Login("hq", "hq123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("EDIT|0").Command("EXPAND|1");
        Assert.Equal("a.jpg", Browser.Attr(b.Tag("tbFILES1"), "value"));
        // Only RP_DESC is posted while R2 is expanded. The following checks show R1 was saved, its
        // FILES still holds a.jpg, and the message names R1.
        string line = Db.LineSince(() => b.Post(new Dictionary<string, string> { { Form + "DXEditor_RP_DESC", "已派員" } }, "ASPxGridView1", "UPDATE"));
        Assert.Equal("已派員", Db.Value("select RP_DESC from dbo.HQ_Repair where MsgId='R1'"));
        Assert.Contains("a.jpg", (string)Db.Value("select FILES from dbo.HQ_Repair where MsgId='R1'"));
        Assert.Contains("【報修編號】100000000001", line);
    }

    [Fact]
    public void Delete_RemovesRowAndSendsLine() {
        Browser b = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair");
        // The command deletes at once, so the notification is captured around it.
        string line = Db.LineSince(() => b.Command("DELETE|0"));
        Assert.Null(Db.Value("select MsgId from dbo.HQ_Repair where MsgId='R1'"));
        Assert.Contains("【報修編號】100000000001", line);
        Assert.Contains("(單據刪除)", line);
        Assert.Contains("刪除完成，LINE發送訊息<發送完成，成功 1 筆，失敗 0 筆。>。", b.Alerts);
    }

    [Fact]
    public void StoreUser_EditAndDeleteOnlyWhileProposed() {
        Browser store = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair");
        // store1 gets edit and delete only on row 0 (R1, 提出) and not on row 1 (R2, 已處理), while hq
        // gets both on row 1.
        Assert.Contains("EDIT|0", store.Html);
        Assert.Contains("DELETE|0", store.Html);
        Assert.DoesNotContain("EDIT|1", store.Html);
        Assert.DoesNotContain("DELETE|1", store.Html);

        Browser hq = Browser.Login("hq", "hq123").Get("HQ_Repair.aspx?Sel=HQ_Repair");
        Assert.Contains("EDIT|1", hq.Html);
        Assert.Contains("DELETE|1", hq.Html);
    }
}
