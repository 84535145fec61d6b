/*
 * Posts a message as a form field to the LINE Notify address in appSettings LineNotifyUrl,
 * authorizing with a bearer token, and reports the outcome as a string.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace mainlib {
    // LINE Notify：以權杖發送訊息，服務位址取自 appSettings 的 LineNotifyUrl
    public class lineapi {
        //發送成功傳回空字串，失敗傳回錯誤訊息
        public string Notification(string access_token, string message) {
            // A missing LineNotifyUrl gives null; UploadValues then throws ArgumentNullException,
            // which the catch below does not handle.
            string url = System.Configuration.ConfigurationManager.AppSettings["LineNotifyUrl"];
            using (WebClient wc = new WebClient()) {
                wc.Encoding = Encoding.UTF8;
                wc.Headers[HttpRequestHeader.Authorization] = "Bearer " + access_token;
                try {
                    wc.UploadValues(url, new NameValueCollection { { "message", message } });
                    return "";
                }
                catch (WebException ex) {
                    // With no HTTP response, as on a connection failure, the exception text is
                    // returned; an HTTP error status instead returns the service's response body.
                    if (ex.Response == null) return ex.Message;
                    using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream())) {
                        return sr.ReadToEnd();
                    }
                }
            }
        }
    }
}
