/*
 * Drives the site over HTTP for tests, the way a browser would. Each Get or Post stores the final
 * URL and HTML, and the next post reads its fields from that stored HTML, so every post must
 * follow a page load. Login fetches the login page and posts the credentials, while Command posts
 * a grid command with ASPxGridView1 as the event target. Read throws with the page text stripped
 * of tags whenever the status is not a success. The query helpers use regular expressions to pull
 * tags, selected options, twelve-digit row numbers and alert or cpUpdatedMessage texts out of the
 * current HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

// 測試用瀏覽器：保留 cookie；回傳表單時帶上頁面的欄位 (隱藏欄位、輸入值、選取值)，
// 回傳命令以 __EVENTTARGET / __EVENTARGUMENT 送出
public class Browser {
    public const string Site = "http://127.0.0.1:8090/";
    /// <summary>
    /// One cookie container serves the whole instance, so the login session carries over to later
    /// requests.
    /// </summary>
    private HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

    public Uri Url;
    public string Html;

    public static Browser Login(string user, string password) {
        Browser b = new Browser().Get("Login.aspx");
        return b.Post(new Dictionary<string, string> { { "tbUSER_ID", user }, { "tbUSER_PASSWD", password }, { "btnLOGIN", "登入" } });
    }

    public Browser Get(string path) {
        return Read(client.GetAsync(Site + path).Result);
    }

    public Browser Command(string argument) {
        return Post(new Dictionary<string, string>(), "ASPxGridView1", argument);
    }

    /// <summary>
    /// Starts from every field of the current page, and entries in values then override them. The
    /// form is sent as multipart, with the optional file under the name FileUpload1.
    /// </summary>
    public Browser Post(Dictionary<string, string> values, string target = "", string argument = "", string fileName = null, byte[] file = null) {
        Dictionary<string, string> fields = Fields();
        fields["__EVENTTARGET"] = target;
        fields["__EVENTARGUMENT"] = argument;
        foreach (var v in values) fields[v.Key] = v.Value;
        MultipartFormDataContent content = new MultipartFormDataContent();
        foreach (var f in fields) content.Add(new StringContent(f.Value), f.Key);
        if (file != null) content.Add(new ByteArrayContent(file), "FileUpload1", fileName);
        // The form's action is HTML-decoded and resolved against the current URL, so a relative
        // action posts back to the page's own folder.
        string action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
        return Read(client.PostAsync(new Uri(Url, action), content).Result);
    }

    public HttpResponseMessage PostRaw(Dictionary<string, string> values) {
        Dictionary<string, string> fields = Fields();
        foreach (var v in values) fields[v.Key] = v.Value;
        // Posts URL-encoded to the current URL, without setting __EVENTTARGET or __EVENTARGUMENT
        // and without checking the status, and returns the raw response.
        return client.PostAsync(Url, new FormUrlEncodedContent(fields)).Result;
    }

    private Browser Read(HttpResponseMessage r) {
        Url = r.RequestMessage.RequestUri;
        Html = r.Content.ReadAsStringAsync().Result;
        Assert(r.IsSuccessStatusCode, Html);
        return this;
    }

    private static void Assert(bool ok, string html) {
        if (!ok) throw new Exception(Regex.Replace(html, "<[^>]+>", " "));
    }

    //可回傳的欄位 (停用的不送)
    public Dictionary<string, string> Fields() {
        Dictionary<string, string> f = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(Html, "<input[^>]*>")) {
            string type = Attr(m.Value, "type");
            // Submit and button inputs are left out so that only a button named in values is sent
            // as clicked, and file inputs are sent only as file content through Post.
            if (Attr(m.Value, "name") == null || m.Value.Contains("disabled") || type == "submit" || type == "button" || type == "file") continue;
            f[Attr(m.Value, "name")] = Attr(m.Value, "value") ?? "";
        }
        foreach (Match m in Regex.Matches(Html, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline)) {
            if (m.Groups[1].Value.Contains("disabled")) continue;
            f[Attr(m.Value, "name")] = Select(m.Groups[2].Value);
        }
        return f;
    }

    private static string Select(string options) {
        Match sel = Regex.Match(options, "<option selected=\"selected\" value=\"([^\"]*)\"");
        // With no selected option, the first option's value is used, as a browser would submit it.
        if (!sel.Success) sel = Regex.Match(options, "<option value=\"([^\"]*)\"");
        return WebUtility.HtmlDecode(sel.Groups[1].Value);
    }

    public static string Attr(string tag, string name) {
        Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
        return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
    }

    //控制項的標籤 (id 以此結尾)
    public string Tag(string id) {
        // The optional underscore-and-digits suffix also matches ids that end in an index.
        return Regex.Match(Html, "<(input|select|span|div|a)[^>]*id=\"[^\"]*" + id + "(_\\d+)?\"[^>]*>").Value;
    }

    public string Selected(string id) {
        return Select(Regex.Match(Html, "<select[^>]*id=\"[^\"]*" + id + "(_\\d+)?\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[2].Value);
    }

    //格線的報修編號 (依列順序)
    public string[] Rows {
        get { return Regex.Matches(Html, "<td>(\\d{12})</td>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray(); }
    }

    //alert 與格線 EndCallback 的訊息
    public string Alerts {
        get {
            string s = string.Join("\n", Regex.Matches(Html, "alert\\('([^']*)'\\)").Cast<Match>().Select(m => m.Groups[1].Value));
            foreach (Match m in Regex.Matches(Html, "\"cpUpdatedMessage\":\"((?:[^\"\\\\]|\\\\.)*)\"")) s += "\n" + Regex.Unescape(m.Groups[1].Value);
            return s;
        }
    }
}
