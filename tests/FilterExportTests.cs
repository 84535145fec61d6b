/*
 * Checks, as hq, the header filter lists for type and status and the Excel export. Header filter
 * commands (HF to open, HFSET to pick) are issued on the grid and the remaining row numbers are
 * compared. The export posts the button and reads the raw response as HTML table text.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

// 標題篩選與匯出 Excel
public class FilterExportTests {
    public FilterExportTests() {
        Db.Repairs();
    }

    [Fact]
    public void HeaderFilter_ByTypeAndByStatus() {
        Browser b = Browser.Login("hq", "hq123").Get("HQ_Repair.aspx?Sel=HQ_Repair").Command("HF|0|RP_TYPE");
        Assert.Matches("\\(全部\\).*水電.*冷氣空調.*收銀設備", b.Html);
        // HFSET counts from the first real entry, so 1 is 冷氣空調 (A02), leaving only R2; -1 is (全部)
        // and restores R1 and R2.
        b.Command("HFSET|1|RP_TYPE");
        Assert.Equal(new[] { "100000000002" }, b.Rows);
        b.Command("HFSET|-1|RP_TYPE");
        Assert.Equal(new[] { "100000000001", "100000000002" }, b.Rows);

        b.Command("HF|0|RP_STATUS");
        Assert.Matches("\\(全部\\).*提出.*處理中.*已處理.*已結案", b.Html);
        // Index 0 of the status list is 提出, so only R1 remains.
        b.Command("HFSET|0|RP_STATUS");
        Assert.Equal(new[] { "100000000001" }, b.Rows);
    }

    [Fact]
    public async Task Export_SendsGridAsXls() {
        Browser b = Browser.Login("hq", "hq123").Get("HQ_Repair.aspx?Sel=HQ_Repair");
        HttpResponseMessage r = b.PostRaw(new Dictionary<string, string> { { "btnEXPORT", "匯出" } });
        Assert.Equal("application/vnd.ms-excel", r.Content.Headers.ContentType.MediaType);
        Assert.Equal("門市報修.xls", WebUtility.UrlDecode(r.Content.Headers.ContentDisposition.FileNameStar));
        string xls = await r.Content.ReadAsStringAsync();
        // R1's row carries its CREATE_DT day, store, type code and content.
        Assert.Contains("<tr><td>100000000001</td><td>" + DateTime.Today.ToString("yyyy-MM-dd") + "</td><td>S001</td><td>A01</td><td>冷氣不冷</td>", xls);
        Assert.Contains("<td>有 1 個附件</td>", xls);
        Assert.Contains("<td>報修編號</td>", xls);
    }
}
