// Stand-in for the HTTP library's helper: a real request made with HttpWebRequest, and the two static
// helpers that HttpExtend calls.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace CsharpHttpHelper
{
    public class HttpHelper
    {
        private static readonly string[] CookieAttributes = { "path", "domain", "expires", "max-age", "samesite", "secure", "httponly", "version", "comment" };

        public HttpResult GetHtml(HttpItem item)
        {
            var request = (HttpWebRequest)WebRequest.Create(item.URL);
            request.Method = string.IsNullOrEmpty(item.Method) ? "GET" : item.Method.ToUpper();
            request.Timeout = item.Timeout;
            request.ReadWriteTimeout = item.ReadWriteTimeout;
            request.UserAgent = item.UserAgent;
            request.ContentType = item.ContentType;
            request.Referer = item.Referer;
            request.AllowAutoRedirect = item.Allowautoredirect;
            if (!string.IsNullOrEmpty(item.Cookie))
            {
                request.Headers[HttpRequestHeader.Cookie] = item.Cookie;
            }
            if (request.Method == "POST")
            {
                var bytes = Encoding.UTF8.GetBytes(item.Postdata ?? "");
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                var html = reader.ReadToEnd();
                return new HttpResult
                {
                    Cookie = response.Headers["Set-Cookie"],
                    Header = response.Headers,
                    Html = item.IsToLower ? html.ToLower() : html
                };
            }
        }

        public static string URLEncode(string str)
        {
            return HttpUtility.UrlEncode(str, Encoding.UTF8);
        }

        /// <summary>
        /// Set-Cookie 或 Cookie 字符串只留 name=value;name=value
        /// </summary>
        public static string GetSmallCookie(string cookie)
        {
            if (string.IsNullOrEmpty(cookie))
            {
                return "";
            }
            var pairs = cookie.Split(';', ',')
                .Select(f => f.Trim())
                .Where(f => f.IndexOf('=') > 0 && !CookieAttributes.Contains(f.Substring(0, f.IndexOf('=')).Trim().ToLower()));
            return string.Join(";", pairs);
        }
    }
}
