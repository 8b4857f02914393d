/*
 * Command-line demo of the HTTP helpers. With shorten, it prints a short link for a URL. With a
 * single URL, it fetches the page and prints its links, its cookies and its location URL.
 */
using CsharpHttpHelper;
using CsharpHttpHelper.Extend;
using System;

namespace Example
{
    public static class HttpExample
    {
        /// <summary>
        /// http &lt;url&gt;：取网页，列出链接、Cookie 和跳转地址；http shorten &lt;url&gt; &lt;minutes&gt;：生成短链接
        /// </summary>
        public static int Run(string[] args)
        {
            if (args.Length == 3 && args[0] == "shorten")
            {
                // int.Parse throws if the minute count is not a number.
                Console.WriteLine(HttpExtend.EncryptionURL(args[1], int.Parse(args[2])));
                return 0;
            }
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Example http <url> | http shorten <url> <minutes>");
                return 2;
            }
            var result = new HttpHelper().GetHtml(args[0]);
            foreach (var link in HttpExtend.RegexMatchesUrl(result.Html))
            {
                Console.WriteLine("link: " + link);
            }
            // Merging into an empty string keeps only the name=value pairs of the Set-Cookie
            // header, as the tests expect of UpdateCookies.
            Console.WriteLine("cookies: " + HttpExtend.UpdateCookies("", result.Cookie));
            Console.WriteLine("location: " + HttpExtend.GetLocationUrl(args[0]));
            return 0;
        }
    }
}
