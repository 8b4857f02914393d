// Stand-in for the HTTP library's request settings: only the members that HttpExtend sets.
namespace CsharpHttpHelper
{
    public class HttpItem
    {
        public string URL { get; set; }
        public string Method { get; set; } = "GET";
        public bool IsToLower { get; set; }
        public string Cookie { get; set; }
        public string Referer { get; set; }
        public string Postdata { get; set; }
        public int Timeout { get; set; } = 100000;
        public int ReadWriteTimeout { get; set; } = 30000;
        public string UserAgent { get; set; }
        public string ContentType { get; set; }
        public bool Allowautoredirect { get; set; } = true;
    }
}
