// Stand-in for the HTTP library's response: only the members that HttpExtend and its callers read.
using System.Net;

namespace CsharpHttpHelper
{
    public class HttpResult
    {
        /// <summary>
        /// 响应的 Set-Cookie
        /// </summary>
        public string Cookie { get; set; }
        public WebHeaderCollection Header { get; set; }
        public string Html { get; set; }
    }
}
