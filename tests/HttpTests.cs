/*
 * xUnit tests for the HttpExtend helpers. HttpTextTests checks text, encoding, cookie, hash, time
 * and cipher helpers with fixed inputs and no network. HttpServerTests runs against a
 * StubServerProcess that serves files written to it. The server tests fetch a page, check the
 * HttpItem values that the GetItem overloads fill in, and send the short-link call through a proxy
 * pointed at that server. xUnit builds a new HttpServerTests instance for each test, so each test
 * gets a freshly written index.html and its own server.
 */
using CsharpHttpHelper;
using CsharpHttpHelper.Extend;
using System;
using System.Collections.Generic;
using System.Net;
using Xunit;

namespace Tests
{
    public class HttpTextTests
    {
        [Fact]
        public void FindsLinksInText()
        {
            // The &amp; in the text is expected back as & in the found URL, and the href value
            // counts as a second link.
            var text = "see http://a.example/p?x=1&amp;y=2 and <a href=\"https://b.example/q\">b</a>";
            Assert.Equal("http://a.example/p?x=1&y=2", HttpExtend.RegexMatchUrl(text));
            // RegexMatchUrl gives the first match, while RegexMatchesUrl gives every match in
            // order.
            Assert.Equal(new[] { "http://a.example/p?x=1&y=2", "https://b.example/q" }, HttpExtend.RegexMatchesUrl(text));
            Assert.Equal("42", HttpExtend.RegexMatch("id=42;", @"id=(\d+)"));
            // No match gives an empty string, not null.
            Assert.Equal("", HttpExtend.RegexMatch("none", @"id=(\d+)"));
            Assert.Empty(HttpExtend.RegexMatchesUrl(""));
            Assert.Equal("", HttpExtend.RegexMatchUrl(""));
        }

        [Fact]
        public void BuildsRequestData()
        {
            // Non-string members are formatted as text, and a member that is null is left out.
            Assert.Equal("a=1&b=2", new { a = "1", b = 2 }.ConvertReqParameter());
            Assert.Equal("a=1", new { a = "1", b = (string)null }.ConvertReqParameter());
            // Pairs with empty values are skipped, a space becomes +, and the comma and colon
            // become %2C and %3A. An empty dictionary gives null here, but GetSendData gives an
            // empty string for one.
            Assert.Equal("a=1+2&c=x%2Cy%3A", HttpExtend.BuildQuery(new Dictionary<string, string> { { "a", "1 2" }, { "b", "" }, { "c", "x,y:" } }));
            Assert.Null(HttpExtend.BuildQuery(new Dictionary<string, string>()));
            // é is encoded as its two UTF-8 bytes.
            Assert.Equal("a=x%2Fy&b=%C3%A9", HttpExtend.GetSendData(new Dictionary<string, string> { { "a", "x/y" }, { "b", "é" } }));
            Assert.Equal("", HttpExtend.GetSendData(new Dictionary<string, string>()));
            Assert.Equal("a%2Fb%3D", HttpExtend.UrlEncode("a/b="));
        }

        [Fact]
        public void JsonToDictionaryReadsOneLevel()
        {
            var dic = HttpExtend.JsonToDictionary("{\"a\":1,\"b\":\"x\"}");
            // Numbers come back as long, which is why 1L is expected.
            Assert.Equal(1L, dic["a"]);
            Assert.Equal("x", dic["b"]);
            // Text that is not JSON gives null instead of throwing.
            Assert.Null(HttpExtend.JsonToDictionary("not json"));
        }

        [Fact]
        public void StripsTagsAndDecodesUnicode()
        {
            // The tags are removed, the outer spaces go, and &nbsp; with the space after it
            // becomes one space.
            Assert.Equal("Hello World", HttpExtend.ReplaceHtmlTag(" <p>Hello&nbsp; <b>World</b></p> "));
            // With a length of 5 the leading space is kept and the text is cut to five characters.
            Assert.Equal(" Hell", HttpExtend.ReplaceHtmlTag(" <p>Hello</p>", 5));
            Assert.Equal("你好 x", HttpExtend.Unicode2String("\\u4f60\\u597D x"));
        }

        [Fact]
        public void Base64RoundTrips()
        {
            Assert.Equal("YWJj", HttpExtend.StringToBase64String("abc"));
            Assert.Equal("abc", HttpExtend.Base64StringToString("YWJj"));
            Assert.Equal("YWJj", HttpExtend.AESCryption.StringToBase64String("abc"));
            Assert.Equal("abc", HttpExtend.AESCryption.Base64StringToString("YWJj"));
            Assert.Equal("", HttpExtend.StringToBase64String(""));
            Assert.Equal("", HttpExtend.AESCryption.Base64StringToString(""));
        }

        [Fact]
        public void UpdatesAndReadsCookies()
        {
            // b is replaced where it stands and c is appended. The path, expires and HttpOnly
            // attributes are dropped, and the comma inside the expires date does not start a new
            // cookie.
            Assert.Equal("a=1;b=3;c=4", HttpExtend.UpdateCookies("a=1; b=2", "b=3; path=/, c=4; expires=Wed, 21 Oct 2015 07:28:00 GMT; HttpOnly"));
            // This overload takes the old cookies as its argument and the result's Cookie as the
            // update; the expected string lists a=9 after b=2.
            Assert.Equal("b=2;a=9", new HttpResult { Cookie = "a=9; Path=/" }.UpdateCookies("a=1;b=2"));
            Assert.Equal("x=1", HttpExtend.UpdateCookies("", "x=1"));
            // A null update leaves the old cookies unchanged, and a null old string with an empty
            // update gives an empty string.
            Assert.Equal("x=1", HttpExtend.UpdateCookies("x=1", null));
            Assert.Equal("", HttpExtend.UpdateCookies((string)null, ""));
            // A repeated name keeps its first position but takes the last value, and "bad", which
            // has no =, is dropped.
            Assert.Equal("a=3;b=2", "a=1; b=2; a=3; bad".SimpleCookies());
            // The expected value stops before the underscore. A missing name gives an empty
            // string.
            Assert.Equal("abc", HttpExtend.GetCookiesValue("sid", "a=1; sid=abc_123"));
            Assert.Equal("", HttpExtend.GetCookiesValue("sid", "a=1"));
        }

        [Fact]
        public void HashesAndHex()
        {
            // Unlike Util, this MD5 hex is upper case.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", HttpExtend.GetMD5String("abc"));
            Assert.Equal("0AFF", HttpExtend.ByteToHex(new byte[] { 10, 255 }));
            // HexToByte accepts lower case and spaces between bytes.
            Assert.Equal(new byte[] { 10, 255 }, HttpExtend.HexToByte("0a ff"));
            Assert.Equal("61,62", HttpExtend.ToHex("ab", "utf-8", true));
            Assert.Equal("61626320", HttpExtend.ToHex("abc", "utf-8", false));
        }

        [Fact]
        public void TimeStamps()
        {
            // The current time in whole seconds since the Unix epoch. The ±2 margin allows for the
            // clock moving during the test.
            var now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            Assert.InRange(long.Parse(HttpExtend.GetTimeStamp()), now - 2, now + 2);
            var time = HttpExtend.GetDateTime("1700000000");
            // A 10-digit value in seconds and a 13-digit value in milliseconds are expected to
            // give the same time.
            Assert.Equal(time, HttpExtend.GetDateTime("1700000000000"));
            Assert.Equal(1700000000, HttpExtend.GetTimeStamp(time));
            // With true the stamp is in milliseconds and keeps the 500; with false it is in
            // seconds and drops them.
            Assert.Equal(1700000000500L, HttpExtend.GetTimeStamp(time.AddMilliseconds(500), true));
            Assert.Equal(1700000000L, HttpExtend.GetTimeStamp(time.AddMilliseconds(500), false));
        }

        [Fact]
        public void DesRoundTrips()
        {
            // Uses an 8-character key and IV.
            var secret = HttpExtend.DESEncrypt("hello 世界", "12345678", "87654321");
            Assert.NotEqual("hello 世界", secret);
            Assert.Equal("hello 世界", HttpExtend.DESDecrypt(secret, "12345678", "87654321"));
            // Input that is not Base64 decrypts to an empty string instead of throwing.
            Assert.Equal("", HttpExtend.DESDecrypt("not base64!", "12345678", "87654321"));
        }

        [Fact]
        public void AesRoundTrips()
        {
            var aes = new HttpExtend.AESCryption();
            // A 32-character key.
            var key = "0123456789abcdef0123456789abcdef";
            var secret = aes.AesEncrypt("hello 世界", key);
            Assert.Equal("hello 世界", aes.AesDecrypt(secret, key));
            // Empty plaintext encrypts to null, and null ciphertext decrypts to null.
            Assert.Null(aes.AesEncrypt("", key));
            Assert.Null(aes.AesDecrypt(null, key));
        }
    }

    public class HttpServerTests : IDisposable
    {
        private readonly StubServerProcess _server = new StubServerProcess();
        private readonly HttpHelper _http = new HttpHelper();

        public HttpServerTests()
        {
            _server.Write("index.html", "<a href=\"http://a.example/\">A</a>");
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public void FetchesPages()
        {
            var url = _server.Url + "index.html";
            Assert.Equal("<a href=\"http://a.example/\">A</a>", _http.GetHtml(url).Html);
            Assert.Equal("<a href=\"http://a.example/\">A</a>", _http.GetHtml(url, "a=1", "x=1", "http://r.example/").Html);
            // A 404 from the server still yields its body in Html instead of an exception.
            Assert.Contains("not found", _http.GetHtml(_server.Url + "missing").Html);

            var item = _http.GetItem(url, "a=1", "x=1");
            // Given postdata and a cookie, the item is a lowercase "post", the Referer is the URL
            // itself, the timeout is 10000 and redirects are allowed.
            Assert.Equal(("post", url, "a=1", "x=1", 10000, true), (item.Method, item.Referer, item.Cookie, item.Postdata, item.Timeout, item.Allowautoredirect));
            var timed = _http.GetItem(url, 60000, referer: "http://r.example/");
            // A named timeout gives a "get" item whose ReadWriteTimeout is 5000.
            Assert.Equal(("get", "http://r.example/", 60000, 5000), (timed.Method, timed.Referer, timed.Timeout, timed.ReadWriteTimeout));
            Assert.Equal("<a href=\"http://a.example/\">A</a>", _http.GetHtml(timed, true).Html);
            // After GetHtml(timed, true), the test expects both of the item's timeouts to be
            // 30000.
            Assert.Equal((30000, 30000), (timed.Timeout, timed.ReadWriteTimeout));
        }

        [Fact]
        public void ShortLinkLeadsBackToUrl()
        {
            // The default proxy is saved here and restored in finally, so other tests do not keep
            // routing through this server.
            var proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy(_server.Url, true);
            try
            {
                var link = HttpExtend.EncryptionURL("http://a.example/p?x=1&y=3", 5);
                // The link is expected to start with the short-link host and /s/, and
                // GetLocationUrl is expected to follow it back to the original URL.
                Assert.StartsWith("http://shortlink.example/s/", link);
                Assert.Equal("http://a.example/p?x=1&y=3", HttpExtend.GetLocationUrl(link));
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void LocationIsEmptyWhenServerIsDown()
        {
            // Nothing listens on port 1, and the expected result is an empty string rather than an
            // exception.
            Assert.Equal("", HttpExtend.GetLocationUrl("http://localhost:1/"));
        }
    }
}
