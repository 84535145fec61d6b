/*
 * Covers the attachment upload and the links shown in an expanded row, as store1 inside a new-row
 * form. A file is posted with the upload button, and the alert and the filename text box
 * (ASPxTextBox1) are read. The name is then saved into a tbFILES field through UPDATE and the row
 * is expanded to follow its link.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

// 附件上傳與展開列的附件連結
public class UploadTests {
    const string Form = "ASPxGridView1$";

    public UploadTests() {
        Db.Repairs();
    }

    [Fact]
    public void Upload_SaveAndExpandLinksToFile() {
        Browser b = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("NEW");
        // A random eight-character name keeps files from earlier runs in the uploads folder from
        // clashing.
        string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt";
        b.Post(new Dictionary<string, string> { { Form + "DXEditor_RP_CONTENT", "燈不亮" }, { "btnFileUpload", "上傳" } }, fileName: name, file: Encoding.UTF8.GetBytes("照片"));
        Assert.Contains("上傳成功！請記得關閉附件上傳試窗，這樣才算上傳完成。", b.Alerts);
        Assert.Equal(name, Browser.Attr(b.Tag("ASPxTextBox1"), "value"));
        // Uploading keeps the content already typed into the form.
        Assert.Equal("燈不亮", Browser.Attr(b.Tag("DXEditor_RP_CONTENT"), "value"));

        //關閉視窗 (closeUpload) 把檔名放進第一個空的附件欄
        b.Post(new Dictionary<string, string> {
            { Form + "edit_FILES$tbFILES1", name }, { "ASPxTextBox1", "" }, { Form + "DXEditor_RP_EXPIRY", DateTime.Today.ToString("yyyy-MM-dd") } }, "ASPxGridView1", "UPDATE");
        string uid = DateTime.Today.ToString("yyyyMMdd") + "0001";
        // The new row's position in the list is looked up by its number before expanding.
        b.Command("EXPAND|" + Array.IndexOf(b.Rows, uid));
        string href = Browser.Attr(b.Tag("ASPxHyperLink100"), "href");
        Assert.Equal("/uploads/" + name, href);
        // A new, logged-out Browser fetches the link, with the leading slash dropped, and gets the
        // uploaded bytes back.
        Assert.Equal("照片", new Browser().Get(href.Substring(1)).Html);
        Assert.DoesNotContain("沒有附件", b.Html);
    }

    [Fact]
    public void Upload_SameNameKeepsEarlierFile() {
        Browser b = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("NEW");
        string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt";
        b.Post(new Dictionary<string, string> { { "btnFileUpload", "上傳" } }, fileName: name, file: Encoding.UTF8.GetBytes("第一張"));
        b.Post(new Dictionary<string, string> { { "btnFileUpload", "上傳" } }, fileName: name, file: Encoding.UTF8.GetBytes("第二張"));
        string second = Browser.Attr(b.Tag("ASPxTextBox1"), "value");
        // A second file under the same name is saved under a different name, and both files stay
        // readable.
        Assert.NotEqual(name, second);
        Assert.Equal("第一張", new Browser().Get("uploads/" + name).Html);
        Assert.Equal("第二張", new Browser().Get("uploads/" + second).Html);
    }

    [Fact]
    public void Upload_WithoutFileAlerts() {
        Browser b = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("NEW");
        b.Post(new Dictionary<string, string> { { "btnFileUpload", "上傳" } });
        Assert.Contains("請先讀取檔案。", b.Alerts);
    }

    [Fact]
    public void Expand_RowWithoutFilesShowsMessage() {
        // Row 1 is R2, which was seeded without FILES.
        Browser b = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("EXPAND|1");
        Assert.Contains("沒有附件", b.Html);
        Assert.DoesNotContain("ASPxHyperLink", b.Html);
    }
}
