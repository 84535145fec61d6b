/*
 * Exercises the HQ_Repair page through the site as guest, store1 and hq. It covers rejected
 * logins, the default list of this month's rows, date and store queries, and opening one repair by
 * its MsgId. Expected rows are the RP_UID values seeded by Db.Repairs, which the constructor
 * reloads before each test.
 */
using System;
using System.Collections.Generic;
using Xunit;

// HQ_Repair.aspx 的登入、列表、查詢與開啟單一報修單，經由網站 (nginx + fastcgi-mono-server4)
public class PageTests {
    public PageTests() {
        Db.Repairs();
    }

    [Fact]
    public void Login_WithoutRightOrWrongPassword() {
        Browser guest = Browser.Login("guest", "guest123").Get("HQ_Repair.aspx?Sel=HQ_Repair");
        // A user without the menu right is sent to MainPage with a message.
        Assert.EndsWith("/MainPage.aspx?Sel=HQ_Repair", guest.Url.ToString());
        Assert.Contains("您沒有 HQ_Repair 的使用權限", guest.Html);

        Browser wrong = Browser.Login("hq", "bad");
        Assert.EndsWith("/Login.aspx", wrong.Url.ToString());
        Assert.Contains("帳號或密碼錯誤", wrong.Html);
    }

    [Fact]
    public void StoreUser_SeesThisMonthOfHisStore() {
        Browser b = Browser.Login("store1", "store123").Get("HQ_Repair.aspx?Sel=HQ_Repair");
        Assert.Equal(new[] { "100000000001", "100000000002" }, b.Rows);
        // The store dropdown that follows cbSTORE_NO offers store1 no other store.
        Assert.DoesNotContain("S002", b.Html.Substring(b.Html.IndexOf("cbSTORE_NO")));
        Assert.Contains("labNO_STORE_0\">台北門市</span>", b.Html);
        Assert.Contains("labFILES_0\">有 1 個附件</span>", b.Html);
        Assert.Contains("labRP_TYPE_1\">冷氣空調</span>", b.Html);
        // R1, whose expiry was two days ago, is drawn red with a title. R2, due in ten days, gets
        // no title.
        Assert.Matches("<tr title=\"已經過了維修期限\" onmouseover=\"[^\"]+\" onmouseout=\"[^\"]+\" style=\"color:Red;\">\\s*<td>.*?<td>100000000001</td>", b.Html);
        Assert.DoesNotMatch("<tr title=[^>]*>\\s*<td>.*?<td>100000000002</td>", b.Html);
    }

    [Fact]
    public void HeadOffice_QueriesAnyStoreAndRange() {
        Browser b = Browser.Login("hq", "hq123").Get("HQ_Repair.aspx?Sel=HQ_Repair");
        Assert.Equal(new[] { "100000000001", "100000000002" }, b.Rows);
        string month = DateTime.Today.ToString("yyyy-MM-01");
        string today = DateTime.Today.ToString("yyyy-MM-dd");

        b.Post(new Dictionary<string, string> { { "cbSTORE_NO", "S002" }, { "deBEGDT", month }, { "deENDDT", today }, { "btnQUERY", "查詢" } });
        Assert.Equal(new[] { "100000000003" }, b.Rows);

        // Begin after end is rejected. Except on the first of the month, the end box is reset to
        // today, so on the 15th (begin 15th, end 1st) it shows the 15th again.
        b.Post(new Dictionary<string, string> { { "deBEGDT", today }, { "deENDDT", month }, { "btnQUERY", "查詢" } });
        Assert.Contains("查詢區間 日期迄天 不可小於 日期起天", b.Alerts);
        // On the first of the month both strings are equal, so the reset check is skipped.
        if (today != month) Assert.Equal(today, Browser.Attr(b.Tag("deENDDT"), "value"));

        // Last day of the previous month, where only R4 lies. R4 belongs to S001, so querying S002
        // finds nothing.
        string lastMonth = DateTime.Today.AddDays(-DateTime.Today.Day).ToString("yyyy-MM-dd");
        b.Post(new Dictionary<string, string> { { "cbSTORE_NO", "S002" }, { "deBEGDT", lastMonth }, { "deENDDT", lastMonth }, { "btnQUERY", "查詢" } });
        Assert.Contains("無資料顯示", b.Alerts);
    }

    [Fact]
    public void OpenOneRepair_ByUID() {
        // UID takes a MsgId. The page narrows to R3 and sets the begin date and store from it.
        Browser b = Browser.Login("hq", "hq123").Get("HQ_Repair.aspx?Sel=HQ_Repair&UID=R3");
        Assert.Equal(new[] { "100000000003" }, b.Rows);
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), Browser.Attr(b.Tag("deBEGDT"), "value"));
        Assert.Equal("S002", b.Selected("cbSTORE_NO"));
    }
}
