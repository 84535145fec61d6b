<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>主畫面</title></head>
<body>
    <h2>主畫面</h2>
    <p><%= HttpUtility.HtmlEncode(Session["LoginUserName"]) %></p>
    <% if (!string.IsNullOrEmpty(Request.QueryString["Sel"])) { %>
    <p style="color:red">您沒有 <%= HttpUtility.HtmlEncode(Request.QueryString["Sel"]) %> 的使用權限。</p>
    <% } %>
    <a href="HQ_Repair.aspx?Sel=HQ_Repair">門市報修</a>
</body>
</html>
