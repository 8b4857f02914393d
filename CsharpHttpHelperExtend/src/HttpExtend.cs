/*
 * Static helpers for scripted HTTP work: pulling URLs out of text with a regex, building query
 * strings and form bodies, merging cookie strings, MD5 and hex/Base64 conversion, Unix timestamps,
 * and DES/AES string encryption. The request helpers build an HttpItem with a desktop browser user
 * agent and a form content type, then pass it to HttpHelper.GetHtml. Cookies from a response can
 * be folded back into the caller's cookie string through UpdateCookies, so the next HttpItem can
 * send them. The class holds no state, and each method works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Reflection;
using System.Web.Script.Serialization;
using System.Net;
using ERPC.Helper;

namespace CsharpHttpHelper.Extend
{
    /// <summary>
    /// Extension and static utility methods. Every member is static except the instance methods of
    /// the nested AESCryption class.
    /// </summary>
    public static class HttpExtend
    {
        /// <summary>
        /// Matches http, https, ftp and ftps URLs whose host has at least one dot, for example
        /// "x.y". An optional tail of URL-safe characters follows the host. The URL is captured in
        /// a named group, which RegexMatchUrl and RegexMatchesUrl read by that exact name.
        /// </summary>
        public const string REGEX_GETURL = @"(?<链接>(?:(?:ht|f)tps?):\/\/[\w\-]+(?:\.[\w\-]+)+(?:[A-Za-z0-9_\-\.,@?^=%&:\/~\+#]*[A-Za-z0-9_\-\.,@?^=%&:\/~\+#])?)";

        /// <summary>
        /// Returns the first URL in content, trimmed, or an empty string when none matches. Null,
        /// empty or whitespace input is returned unchanged, so the result can be null.
        /// </summary>
        public static string RegexMatchUrl(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return content;
            }
            Regex reg = new Regex(REGEX_GETURL, RegexOptions.IgnoreCase);
            // HTML-escaped ampersands are turned back into "&" before matching so query strings in
            // markup come out usable; for example "a.com/?x=1&amp;y=2" yields "a.com/?x=1&y=2".
            var regexStr = content.Replace("&amp;", "&");
            Match match = reg.Match(regexStr);
            if (match.Success)
            {
                return match.Groups["链接"].Value.Replace(@"\/", "/").Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the value of capture group 1 of the first match of regexStr, so the pattern
        /// should contain a capturing group around the wanted text. Matching ignores case; an input
        /// with no match gives an empty string, and null or whitespace input is returned unchanged.
        /// </summary>
        public static string RegexMatch(string content, string regexStr)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return content;
            }
            Regex reg = new Regex(regexStr, RegexOptions.IgnoreCase);
            Match match = reg.Match(content);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns every URL in content, in match order, with the same ampersand unescaping and
        /// trimming as RegexMatchUrl. Null, blank or match-free input gives an empty list rather
        /// than null.
        /// </summary>
        public static List<string> RegexMatchesUrl(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
            {
                return new List<string>();
            }
            Regex reg = new Regex(REGEX_GETURL, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            MatchCollection mc = reg.Matches(content.Replace("&amp;", "&"));
            if (mc == null || mc.Count == 0)
            {
                return new List<string>();
            }
            List<string> list = new List<string>();
            foreach (Match match in mc)
            {
                list.Add(match.Groups["链接"].Value.Replace(@"\/", "/").Trim());
            }
            return list;
        }

        /// <summary>
        /// Turns the public properties of obj into a query string by reflection, using each value's
        /// ToString. Properties that are null or become an empty string are dropped by BuildQuery.
        /// </summary>
        public static string ConvertReqParameter(this object obj)
        {
            var dic = new Dictionary<string, string>();
            PropertyInfo[] infos = obj.GetType().GetProperties();
            foreach (PropertyInfo info in infos)
            {
                dic[info.Name] = info.GetValue(obj, null)?.ToString();
            }

            return BuildQuery(dic);
        }

        /// <summary>
        /// 将参数转成 GET 方式的请求字符串
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static string BuildQuery(IDictionary<string, string> parameters)
        {
            // A null or empty dictionary gives null. A dictionary whose entries are all skipped
            // gives an empty string instead.
            if (parameters == null || parameters.Count == 0)
            {
                return null;
            }
            var query = new StringBuilder();
            bool hasParam = false;
            foreach (var kv in parameters)
            {
                var name = kv.Key;
                var value = kv.Value;
                // 参数值为空，则不参与签名
                if (!String.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
                {
                    if (hasParam)
                    {
                        query.Append("&");
                    }
                    query.Append(name);
                    query.Append("=");
                    // Only the value is encoded, as UTF-8, with spaces becoming "+"; names go in
                    // as they are.
                    query.Append(HttpUtility.UrlEncode(value, Encoding.UTF8));
                    hasParam = true;
                }
            }
            // HttpUtility emits lowercase hex, and only these two escapes are upper-cased
            // afterwards. For example "a,b" encodes to "a%2cb" and is returned as "a%2Cb", while
            // other escapes such as "%2f" stay lowercase.
            return query.ToString().Replace("%2c", "%2C").Replace("%3a", "%3A");
        }


        /// <summary>
        /// json转为键值对(不支持多层)
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static Dictionary<string, object> JsonToDictionary(string json)
        {
            // Delegates to JsonHelper.Deserialize; the result and its handling of bad input are
            // whatever that method gives.
            return JsonHelper.Deserialize<Dictionary<string, object>>(json);
        }

        //替换html标签
        public static string ReplaceHtmlTag(string html, int length = 0)
        {
            // Strips anything between angle brackets, then any "&...;" entity, so
            // "<p>a&nbsp;b</p>" becomes "ab".
            string strText = Regex.Replace(html, "<[^>]+>", "");
            strText = Regex.Replace(strText, "&[^;]+;", "");

            // When length is positive and the text is longer, it is cut to that many characters
            // and returned without trimming. Otherwise the whole text is trimmed.
            if (length > 0 && strText.Length > length)
            {
                return strText.Substring(0, length);
            }

            return strText.Trim();
        }

        /// <summary>
        /// Decodes Base64 into text with Encoding.Default, the same encoding StringToBase64String
        /// uses, so the two reverse each other. Only the exact empty string short-circuits; any
        /// other input goes to the decoder.
        /// </summary>
        public static string Base64StringToString(string base64)
        {
            if (base64 != "")
            {
                char[] chars = base64.ToCharArray();
                byte[] bytes = Convert.FromBase64CharArray(chars, 0, chars.Length);
                return Encoding.Default.GetString(bytes);
            }
            return "";
        }

        /// <summary>
        /// Encodes str with Encoding.Default and then as Base64; a null or empty input gives an
        /// empty string.
        /// </summary>
        public static string StringToBase64String(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                byte[] bytes = Encoding.Default.GetBytes(str);
                return Convert.ToBase64String(bytes);
            }
            return "";
        }

        /// <summary>
        /// Makes a blocking GET to a fixed remote service and returns the response body as it
        /// arrives. The service receives the encoded url, minute and type, plus a sign field, and
        /// network or HTTP errors propagate to the caller.
        /// </summary>
        public static string EncryptionURL(string url, int minute, int type = 2)
        {
            WebClient wc = new WebClient();
            // The sign is the lowercase MD5 of the raw url, then "create_url", then the raw url
            // again. The unencoded url is hashed here, not the encoded form placed in the query.
            return wc.DownloadString("http://shortlink.example/api.asmx/create_url?url=" + HttpHelper.URLEncode(url) + "&minute=" + minute + "&type=" + type + "&sign=" + GetMd5_32byte(url + "create_url" + url).ToLower());
        }

        /// <summary>
        /// 获取MD5值 
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static string GetMd5_32byte(string str)
        {
            String md5Str = String.Empty;
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            byte[] hashBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            for (int i = 0; i < hashBytes.Length; i++)
            {
                md5Str += hashBytes[i].ToString("X2");
            }
            return md5Str;
        }

        #region 获取网页源码

        /// <summary>
        /// Caps the connect and read/write timeouts at 30000 ms before sending item. Both are set
        /// only when Timeout exceeds that cap, so an item with Timeout 60000 is sent with 30000 for
        /// each.
        /// </summary>
        public static HttpResult GetHtml(this HttpHelper http, HttpItem item, bool proxyRequest)
        {
            if (item.Timeout > (30 * 1000))
            {
                item.Timeout = 30 * 1000;
                item.ReadWriteTimeout = 30 * 1000;
            }
            return http.GetHtml(item);
        }

        /// <summary>
        /// Builds the request with GetItem's defaults (10 s timeouts, GET or POST chosen by
        /// postData) and sends it at once.
        /// </summary>
        public static HttpResult GetHtml(this HttpHelper http, string url, string cookies = "", string postData = "", string referer = "")
        {
            HttpItem item = GetItem(http, url, cookies, postData, referer);
            return http.GetHtml(item);
        }
        /// <summary>
        /// Creates an HttpItem that uses POST when postData is non-empty and GET otherwise. The
        /// referer falls back to the url itself, redirects are followed, and the connect and
        /// read/write timeouts are both 10000 ms.
        /// </summary>
        public static HttpItem GetItem(this HttpHelper http, string url, string cookies = "", string postData = "", string referer = "")
        {
            HttpItem item = new HttpItem()
            {
                URL = url,
                Method = string.IsNullOrEmpty(postData) ? "get" : "post",
                IsToLower = false,
                Cookie = cookies,
                Referer = string.IsNullOrEmpty(referer) ? url : referer,
                Postdata = postData,
                Timeout = 10000,
                ReadWriteTimeout = 10000,
                UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/42.0.2311.154 Safari/537.36 LBBROWSER",
                ContentType = "application/x-www-form-urlencoded",
                Allowautoredirect = true
            };

            return item;
        }

        /// <summary>
        /// Same as the other GetItem, except that the connect timeout comes from Timeout and the
        /// read/write timeout is fixed at 5000 ms.
        /// </summary>
        public static HttpItem GetItem(this HttpHelper http, string url, int Timeout, string cookies = "", string postData = "", string referer = "")
        {
            HttpItem item = new HttpItem()
            {
                URL = url,
                Method = string.IsNullOrEmpty(postData) ? "get" : "post",
                IsToLower = false,
                Cookie = cookies,
                Referer = string.IsNullOrEmpty(referer) ? url : referer,
                Postdata = postData,
                Timeout = Timeout,
                ReadWriteTimeout = 5000,
                UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/42.0.2311.154 Safari/537.36 LBBROWSER",
                ContentType = "application/x-www-form-urlencoded",
                Allowautoredirect = true
            };

            return item;
        }

        #endregion 获取网页源码

        /// <summary>
        /// Runs JavaScript through the COM ScriptControl object, found by ProgID; null is returned
        /// when that ProgID is not registered. The code in js is loaded first, and then the
        /// expression in method is evaluated. For example, js "function f(a){return a+1}" with
        /// method "f(1)" returns "2". The result is the value's string form, or null.
        /// </summary>
        public static object ExcuteJs(string js, string method)
        {
            Type sc = Type.GetTypeFromProgID("ScriptControl");
            if (sc == null)
            {
                return null;
            }
            var obj = Activator.CreateInstance(sc);
            // Language must be set before AddCode, or the script engine has no language to parse
            // the code with.
            sc.InvokeMember("Language", BindingFlags.SetProperty, null, obj, new Object[] { "JavaScript" });
            sc.InvokeMember("AddCode", BindingFlags.InvokeMethod, null, obj, new Object[] { js });
            return sc.InvokeMember("Eval", BindingFlags.InvokeMethod, null, obj, new Object[] { method })?.ToString();
        }

        public static string Unicode2String(string source)
        {
            return new Regex(@"\\u([0-9A-F]{4})", RegexOptions.IgnoreCase | RegexOptions.Compiled)
                .Replace(source, x => string.Empty + Convert.ToChar(Convert.ToUInt16(x.Result("$1"), 16)));
        }

        /// <summary>
        /// 根据提交的数据拼接字符串
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public static string GetSendData(Dictionary<string, string> objs)
        {
            // An empty dictionary gives an empty string; otherwise each pair becomes key=value
            // with the value passed through UrlEncode of this class and the key left raw.
            if (objs.Count == 0)
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            foreach (var obj in objs)
            {
                builder.Append(obj.Key + "=" + UrlEncode(obj.Value));
                builder.Append("&");
            }
            var str = builder.ToString();

            // Drops the "&" appended after the last pair, so {a:"1", b:","} gives "a=1&b=%2C".
            return str.Substring(0, str.Length - 1);
        }
        /// <summary>
        /// 更新Cookie
        /// </summary>
        /// <param name="result"></param>
        /// <param name="OldCookie"></param>
        /// <returns></returns>
        public static string UpdateCookies(this HttpResult result, string OldCookie)
        {
            return UpdateCookies(OldCookie, result.Cookie);
        }

        /// <summary>
        /// Cookie去重
        /// </summary>
        /// <param name="cookie"></param>
        /// <returns></returns>
        public static string SimpleCookies(this string cookie)
        {
            Dictionary<string, string> objs = new Dictionary<string, string>();
            var oldCookies = cookie.Split(';');
            if (oldCookies == null && oldCookies.Length == 0)
            {
                return cookie;
            }
            for (int i = 0; i < oldCookies.Length; i++)
            {
                var nameValue = oldCookies[i].Split('=').Select(f => f.Trim()).ToList();
                if (nameValue.Count == 2)
                {
                    objs[nameValue[0]] = nameValue[1];
                }
            }
            List<string> list = new List<string>();
            foreach (var obj in objs)
            {
                list.Add(obj.Key + "=" + obj.Value);
            }
            return string.Join(";", list);
        }

        /// <summary>
        /// 更新Cookie
        /// </summary>
        /// <param name="oldCookie"></param>
        /// <param name="newCookie"></param>
        /// <returns></returns>
        public static string UpdateCookies(string oldCookie, string newCookie)
        {
            // The merge runs only when both strings are non-empty. Otherwise the non-empty one is
            // returned, or "" when both are empty.
            if (!string.IsNullOrEmpty(oldCookie) && !string.IsNullOrEmpty(newCookie))
            {
                oldCookie = HttpHelper.GetSmallCookie(oldCookie);
                // After GetSmallCookie, each side is split on ';', trimmed, and exact duplicate
                // entries are removed.
                var oldCookies = oldCookie.Split(';').Select(f => f.Trim()).Distinct().ToList();
                newCookie = HttpHelper.GetSmallCookie(newCookie);

                var newCookies = newCookie.Split(';').Select(f => f.Trim()).Distinct().ToList();

                // For each new cookie, the first old entry that is identical or has the same name
                // (the text before the first '=') is removed. The break stops the inner loop right
                // after the removal, because the list cannot keep being enumerated after it
                // changes.
                foreach (var cookie in newCookies)
                {
                    foreach (var old in oldCookies)
                    {
                        if (old == cookie || old.Split('=')[0] == cookie.Split('=')[0])
                        {
                            oldCookies.Remove(old);
                            break;
                        }
                    }
                }
                var result = new List<string>(oldCookies);
                // Every new entry of the form name=value removes all remaining entries starting
                // with "name=", including new ones added earlier, and is then appended. A later
                // duplicate in newCookie therefore wins. Old entries a=1, b=2 with new entries
                // b=3, c=4 give "a=1;b=3;c=4".
                foreach (var cookie in newCookies)
                {
                    if (!string.IsNullOrWhiteSpace(cookie))
                    {
                        var nameValue = cookie.Split('=');
                        if (nameValue.Length >= 2)
                        {
                            var sameNameCookies = result.Where(f => f.Trim().StartsWith(nameValue[0] + "=")).ToList();
                            foreach (var item in sameNameCookies)
                            {
                                if (!string.IsNullOrWhiteSpace(item))
                                {
                                    result.Remove(item);
                                }
                            }
                            result.Add(cookie);
                        }
                    }
                }
                // Blank entries, such as the one left by a trailing ';', are removed before
                // joining with ";" without spaces.
                result = result.Where(f => !string.IsNullOrWhiteSpace(f)).ToList();
                return string.Join(";", result.ToArray());
            }
            else
            {
                if (!string.IsNullOrEmpty(oldCookie))
                {
                    return oldCookie;
                }
                if (!string.IsNullOrEmpty(newCookie))
                {
                    return newCookie;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the value of the first cookie whose trimmed name equals cookieName exactly,
        /// including case, or an empty string. Each part splits only on its first '=', so values
        /// may contain '='.
        /// </summary>
        public static string GetCookiesValue(string cookieName, string cookies)
        {
            if (string.IsNullOrEmpty(cookies))
            {
                return string.Empty;
            }

            var cookieItems = cookies.Split(';');
            foreach (var item in cookieItems)
            {
                var itemSplit = item.Split(new[] { '=' }, 2);
                if (itemSplit.Length == 2)
                {
                    if (itemSplit[0].Trim() == cookieName)
                    {
                        // Only the part before the first '_' is returned, so "sid=abc_123" gives
                        // "abc". The value is not trimmed.
                        return itemSplit[1].Split('_')[0];
                    }
                }
            }
            return string.Empty;
        }


        #region 获取MD5

        /// <summary>
        /// 对传入的字符串进行MD5加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetMD5String(string str)
        {
            // Returns the MD5 of the UTF-8 bytes of str as 32 uppercase hex characters, built by
            // ByteToHex.
            MD5 md5 = System.Security.Cryptography.MD5.Create();
            Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
            Byte[] md5bytes = md5.ComputeHash(bytes);
            return ByteToHex(md5bytes);
        }

        #endregion 获取MD5

        #region 加密解密


        /// <summary>
        /// byte型数据转16进制表示的字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ByteToHex(byte[] bytes)
        {
            // Two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF"; a null array gives
            // an empty string.
            string result = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    result += bytes[i].ToString("X2");
                }
            }
            return result;
        }

        /// <summary>
        /// Spaces are removed first, and then each pair of characters is read as one base-16 byte,
        /// so "0A FF" gives {0x0A, 0xFF}.
        /// </summary>
        public static byte[] HexToByte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
            {
                hexString += " ";
            }
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }

        /// <summary>
        /// Seconds since the Unix epoch, measured from UtcNow. Convert.ToInt64 rounds the
        /// fractional seconds to the nearest whole number rather than truncating.
        /// </summary>
        public static string GetTimeStamp()
        {
            return Convert.ToInt64(
                        (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0))
                        .TotalSeconds
                  ).ToString();
        }

        /// <summary>
        /// The epoch is converted to local time, so time is expected in local time. The fractional
        /// seconds are truncated by the int cast.
        /// </summary>
        public static int GetTimeStamp(DateTime time)
        {
            DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (int)(time - dt).TotalSeconds;
        }

        public static DateTime GetDateTime(string timeStamp)
        {
            DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // A 13-character timestamp is read as milliseconds (10000 ticks each); any other
            // length is read as seconds (10000000 ticks each). "1000" therefore adds 1000 seconds
            // to the local epoch, while a 13-digit value such as "1000000000000" adds 10^9
            // seconds. long.Parse throws on non-numeric input.
            long lTime = long.Parse(timeStamp) * (timeStamp.Length == 13 ? 10000 : 10000000);
            TimeSpan toNow = new TimeSpan(lTime);
            return dt.Add(toNow);
        }

        /// <summary>
        /// Same local-epoch difference as the int overload, returned as seconds or as milliseconds
        /// depending on Milliseconds, and truncated either way.
        /// </summary>
        public static long GetTimeStamp(DateTime time, bool Milliseconds)
        {
            DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));

            if (!Milliseconds)
            {
                return (long)(time - dt).TotalSeconds;
            }
            else
            {
                return (long)(time - dt).TotalMilliseconds;
            }
        }

        /// <summary>
        /// 字符串转16进制字符串
        /// </summary>
        /// <param name="s"></param>
        /// <param name="charset"></param>
        /// <param name="fenge"></param>
        /// <returns></returns>
        public static string ToHex(string s, string charset, bool fenge)
        {
            // When s has an odd number of characters (characters, not bytes), a space is appended
            // before encoding. "abc" in UTF-8 becomes "abc " and gives "61626320".
            if ((s.Length % 2) != 0)
            {
                s += " ";//空格
            }
            System.Text.Encoding chs = System.Text.Encoding.GetEncoding(charset);
            byte[] bytes = chs.GetBytes(s);
            string str = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                str += string.Format("{0:X2}", bytes[i]);
                // With fenge set, a comma goes between bytes but not after the last one, so "ab"
                // gives "61,62".
                if (fenge && (i != bytes.Length - 1))
                {
                    str += ",";
                }
            }
            return str.ToLower();
        }

        /// <summary>
        /// Encodes one character at a time. A character that HttpUtility.UrlEncode leaves as a
        /// single character is kept as the original. The space case follows from this: its encoding
        /// "+" is one character long, so the space stays a literal space. A character with a longer
        /// encoding gets that escape in uppercase, so "," becomes "%2C" and a three-byte UTF-8
        /// character becomes three uppercase escapes.
        /// </summary>
        public static string UrlEncode(string text)
        {
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < text.Length; i++)
            {
                char character = text[i];
                if (HttpUtility.UrlEncode(character.ToString()).Length > 1)
                    result.Append(HttpUtility.UrlEncode(character.ToString()).ToUpper());
                else
                    result.Append(character);
            }

            return result.ToString();
        }

        /// <summary>
        /// Des解密
        /// </summary>
        /// <param name="encryptedValue">待处理字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="iv">密钥</param>
        /// <returns></returns>
        public static string DESDecrypt(string encryptedValue, string key, string iv)
        {
            // Any failure returns an empty string instead of throwing. This covers a key or IV
            // that is not 8 UTF-8 bytes, invalid Base64, and bad padding.
            try
            {
                using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider
                {
                    Key = Encoding.UTF8.GetBytes(key),
                    IV = Encoding.UTF8.GetBytes(iv)
                })
                using (ICryptoTransform cryptoTransform = cryptoProvider.CreateDecryptor())
                {
                    var buffer = Convert.FromBase64String(encryptedValue);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
                        {
                            cs.Write(buffer, 0, buffer.Length);
                            // Writing the final block strips the padding and completes the output
                            // before the memory stream is read.
                            cs.FlushFinalBlock();
                        }
                        // Reads ms after the inner using has closed the crypto stream;
                        // MemoryStream.ToArray still works once the stream is closed.
                        return Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Des加密
        /// </summary>
        /// <param name="originalValue">待加密字符串</param>
        /// <param name="key">密钥</param>
        /// <param name="iv">密钥</param>
        /// <returns></returns>
        public static string DESEncrypt(string originalValue, string key, string iv)
        {
            // Unlike DESDecrypt, this method has no try block, so a key or IV that is not 8 UTF-8
            // bytes throws to the caller. The output is Base64 of the DES ciphertext, using the
            // provider's default CBC mode and PKCS7 padding, and DESDecrypt with the same key and
            // IV reverses it.
            using (DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider
            {
                Key = Encoding.UTF8.GetBytes(key),
                IV = Encoding.UTF8.GetBytes(iv)
            })
            using (ICryptoTransform cryptoTransform = cryptoProvider.CreateEncryptor())
            {
                var buffer = Encoding.UTF8.GetBytes(originalValue);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, cryptoTransform, CryptoStreamMode.Write))
                    {
                        cs.Write(buffer, 0, buffer.Length);
                        cs.FlushFinalBlock();  //注意：这句话很重要，没有的话会报：System.Security.Cryptography.CryptographicException:“填充无效，不能被移除。”
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        #endregion
        #region AES加密解密

        /// <summary>
        /// AES string encryption and decryption in ECB mode with PKCS7 padding, exchanged as
        /// Base64. AesDecrypt reverses AesEncrypt only when both are given the same key.
        /// </summary>
        public class AESCryption
        {
            #region AES加密

            /// <summary>
            /// AES加密
            /// </summary>
            /// <param name="str">需要加密字符串</param>
            /// <param name="key">密钥32位</param>
            /// <returns>加密后字符串</returns>
            public string AesEncrypt(string str, string key)
            {
                // The string key becomes its UTF-8 bytes, so it must encode to 16, 24 or 32 bytes;
                // any other length throws when it is assigned.
                return this.AesEncrypt(str, Encoding.UTF8.GetBytes(key));
            }

            /// <summary>
            /// AES加密
            /// </summary>
            /// <param name="str">需要加密字符串</param>
            /// <param name="key">密钥32位</param>
            /// <returns>加密后字符串</returns>
            public string AesEncrypt(string str, byte[] key)
            {
                // A null or empty input returns null rather than an empty ciphertext.
                if (string.IsNullOrEmpty(str)) return null;
                Byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);

                // Only the key is set, so the block size stays at RijndaelManaged's default of 128
                // bits, which is AES. ECB needs no IV, so the same text and key always give the
                // same output.
                RijndaelManaged rm = new RijndaelManaged
                {
                    Key = key,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                ICryptoTransform cTransform = rm.CreateEncryptor();
                Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                return Convert.ToBase64String(resultArray, 0, resultArray.Length);
            }

            /// <summary>
            /// Same conversion as the outer class's Base64StringToString, using Encoding.Default.
            /// </summary>
            public static string Base64StringToString(string base64)
            {
                if (base64 != "")
                {
                    char[] chars = base64.ToCharArray();
                    byte[] bytes = Convert.FromBase64CharArray(chars, 0, chars.Length);
                    return Encoding.Default.GetString(bytes);
                }
                return "";
            }

            /// <summary>
            /// Same conversion as the outer class's StringToBase64String, using Encoding.Default.
            /// </summary>
            public static string StringToBase64String(string str)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    byte[] bytes = Encoding.Default.GetBytes(str);
                    return Convert.ToBase64String(bytes);
                }
                return "";
            }
            #endregion

            #region AES解密

            /// <summary>
            /// AES解密
            /// </summary>
            /// <param name="str">需要解密字符串</param>
            /// <param name="key">密钥</param>
            /// <returns>解密后字符串</returns>
            public string AesDecrypt(string str, string key)
            {
                // Converts the key with UTF-8, the same as the AesEncrypt string overload.
                return this.AesDecrypt(str, Encoding.UTF8.GetBytes(key));
            }

            /// <summary>
            /// AES解密
            /// </summary>
            /// <param name="str">需要解密字符串</param>
            /// <param name="key">密钥</param>
            /// <returns>解密后字符串</returns>
            public string AesDecrypt(string str, byte[] key)
            {
                // A null or empty input returns null. Invalid Base64, a wrong key length, or a key
                // that does not match the ciphertext's padding throws.
                if (string.IsNullOrEmpty(str)) return null;
                Byte[] toEncryptArray = Convert.FromBase64String(str);

                RijndaelManaged rm = new RijndaelManaged
                {
                    Key = key,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                ICryptoTransform cTransform = rm.CreateDecryptor();
                Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

                return Encoding.UTF8.GetString(resultArray);
            }
            #endregion
        }

        #endregion

        /// <summary>
        /// Requests url and returns the response's Location header value. By default redirects are
        /// not followed, so the redirect response itself is read and the target comes from its
        /// Location header. Any exception gives an empty string.
        /// </summary>
        public static string GetLocationUrl(string url, string referer = "", bool allowautoredirect = false)
        {
            try
            {
                HttpHelper http = new HttpHelper();
                HttpItem item = new HttpItem()
                {
                    URL = url,  //URL     必需项  
                    IsToLower = false,//得到的HTML代码是否转成小写     可选项默认转小写  
                    Timeout = 5000,  //连接超时时间     可选项默认为100000  
                    ReadWriteTimeout = 5000,//写入Post数据超时时间         可选项默认为30000  
                    UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/42.0.2311.154 Safari/537.36 LBBROWSER",
                    ContentType = "application/x-www-form-urlencoded",
                    Referer = referer,
                    Allowautoredirect = allowautoredirect//重定向     可选项默认为true  
                };
                HttpResult result = http.GetHtml(item);
                return result.Header["Location"];
            }
            catch
            {

            }
            return string.Empty;
        }
    }
}
