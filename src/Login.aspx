<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<script runat="server">
    //帳號、密碼對照 SYS_userdat (未註銷)
    protected void btnLOGIN_Click(object sender, EventArgs e) {
        using (dblib.NEWPMSEntities db = new dblib.NEWPMSEntities()) {
            dblib.SYS_userdat user = (from a in db.SYS_userdat
                                      where a.USER_ID == tbUSER_ID.Text && a.USER_PASSWD == tbUSER_PASSWD.Text && a.CANCEL == "N"
                                      select a).FirstOrDefault();
            if (user == null) {
                labMESG.Text = "帳號或密碼錯誤";
                return;
            }
            Session["LoginUserId"] = user.USER_ID;
            Session["LoginUserName"] = user.USER_NAME;
        }
        Response.Redirect("MainPage.aspx");
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>登入</title></head>
<body>
    <form id="form1" runat="server">
        <h2>登入</h2>
        帳號 <asp:TextBox ID="tbUSER_ID" runat="server" /><br />
        密碼 <asp:TextBox ID="tbUSER_PASSWD" runat="server" TextMode="Password" /><br />
        <asp:Button ID="btnLOGIN" runat="server" Text="登入" OnClick="btnLOGIN_Click" />
        <asp:Label ID="labMESG" runat="server" ForeColor="Red" />
    </form>
</body>
</html>
