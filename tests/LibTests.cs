/*
 * Calls mainlib.mainfunc, mainlib.lineapi and dblib entities straight against the seeded database,
 * without the web site. Test parallelization is turned off for the assembly because every test
 * class writes the same tables and reads the same LINE log. This class does not call Db.Repairs,
 * so HQ_Repair holds whatever the previous test left.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// mainlib 與 dblib 對 MariaDB 的種子資料
public class LibTests {
    mainlib.mainfunc mf = new mainlib.mainfunc();

    [Fact]
    public void StoreUserHasStore_HeadOfficeHasNone() {
        Assert.Equal("S001", mf.GetUserNO_STORE("store1"));
        // A head office user has no store, but GetUserNO_STORE_HQ gives HQ for it.
        Assert.Equal("", mf.GetUserNO_STORE("hq"));
        Assert.Equal("HQ", mf.GetUserNO_STORE_HQ("hq"));
    }

    [Fact]
    public void CheckUserMenu_GrantedOrMissing() {
        Assert.Equal(1, mf.CheckUserMenu("store1", "HQ_Repair"));
        Assert.Equal(0, mf.CheckUserMenu("guest", "HQ_Repair"));
    }

    [Fact]
    public void GetRP_UID_NextNumberAfterInsert() {
        string first = mf.GetRP_UID();
        // Inserting the issued number makes the next call return a different one. The finally
        // removes the row even when an assertion fails.
        Db.Exec("insert into dbo.HQ_Repair (MsgId, RP_UID) values ('T-UID', @p0)", first);
        try {
            string next = mf.GetRP_UID();
            Assert.StartsWith(DateTime.Now.ToString("yyyyMMdd"), first);
            Assert.NotEqual(first, next);
        }
        finally {
            Db.Exec("delete from dbo.HQ_Repair where MsgId='T-UID'");
        }
    }

    [Fact]
    public void Lookups_FoundOrEmpty() {
        Assert.Equal("門市報修", mf.GetProcText("HQ_Repair").PROC_TEXT);
        // An unknown key yields an object with an empty PROC_TEXT rather than null; the store and
        // type lookups behave the same.
        Assert.Equal("", mf.GetProcText("NONE").PROC_TEXT);
        Assert.Equal("台北門市", mf.GetPOS_NM_STORE(new dblib.cPOS_NM_STORE { NO_STORE = "S001" }).NM_STORE);
        Assert.Equal("", mf.GetPOS_NM_STORE(new dblib.cPOS_NM_STORE { NO_STORE = "S999" }).NM_STORE);
        Assert.Equal("水電", mf.GetRP_TYPE("A01"));
        Assert.Equal("", mf.GetRP_TYPE("Z99"));
    }

    [Fact]
    public void Entities_ReadSeededRows() {
        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            Assert.Equal("新增,修改,刪除", db.LINE_clientdoc_d.Single(a => a.PROC_NAME == "HQ_Repair").PROC_GROUP);
            Assert.Equal("TOKEN-STORE1", db.LineNotify.Single(b => b.CREATE_ID == "store1").access_token);
            Assert.Equal((short)1, db.SYS_userdat.Single(a => a.USER_ID == "hq").USER_PREM);
        }
    }

    [Fact]
    public void Notification_SentOrRefused() {
        mainlib.lineapi api = new mainlib.lineapi();
        // Success returns an empty string and writes a JSON line with token and message to the
        // log. An empty token returns text containing 401.
        Assert.Equal("", api.Notification("TOKEN-T", "報修測試"));
        Assert.Contains("{\"token\": \"TOKEN-T\", \"message\": \"報修測試\"}", File.ReadAllText(Db.LineLog));
        Assert.Contains("401", api.Notification("", "報修測試"));
    }
}
