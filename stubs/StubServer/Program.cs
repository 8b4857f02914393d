// Stand-in server for the services that the libraries call: the short-link web service that
// HttpExtend.EncryptionURL reaches at its fixed address (pointed here through the proxy setting),
// and the files of a folder, such as the update server that UpdaterService reads.
// Usage: StubServer.exe [prefix, default http://*:8090/] [folder]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace StubServer
{
    public static class Program
    {
        private static readonly ConcurrentDictionary<string, Tuple<string, DateTime>> Links = new ConcurrentDictionary<string, Tuple<string, DateTime>>();

        public static void Main(string[] args)
        {
            var prefix = args.FirstOrDefault(a => a.StartsWith("http")) ?? "http://*:8090/";
            var folder = args.FirstOrDefault(a => !a.StartsWith("http"));
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("listening on " + prefix + (folder == null ? "" : ", serving " + Path.GetFullPath(folder)));
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context, folder);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                context.Response.Close();
            }
        }

        private static void Handle(HttpListenerContext context, string folder)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            Console.WriteLine(request.HttpMethod + " " + request.Url);
            if (path == "/api.asmx/create_url")
            {
                var url = request.QueryString["url"];
                if (url == null || request.QueryString["sign"] != Sign(url + "create_url" + url))
                {
                    Reply(response, 403, "sign error");
                    return;
                }
                var code = Guid.NewGuid().ToString("N").Substring(0, 8);
                Links[code] = Tuple.Create(url, DateTime.Now.AddMinutes(int.Parse(request.QueryString["minute"] ?? "0")));
                Reply(response, 200, "http://" + request.UserHostName + "/s/" + code);
                return;
            }
            if (path.StartsWith("/s/"))
            {
                if (Links.TryGetValue(path.Substring(3), out var link) && link.Item2 > DateTime.Now)
                {
                    response.StatusCode = 302;
                    response.RedirectLocation = link.Item1;
                    return;
                }
                Reply(response, 404, "not found");
                return;
            }
            var file = folder == null ? null : Path.Combine(folder, Uri.UnescapeDataString(path).TrimStart('/'));
            if (file != null && File.Exists(file))
            {
                var bytes = File.ReadAllBytes(file);
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }
            Reply(response, 404, "not found");
        }

        private static void Reply(HttpListenerResponse response, int status, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        // The sign as the short-link service's caller makes it: the MD5's bytes in two-digit hex, lower case.
        private static string Sign(string text)
        {
            var hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text));
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }
    }
}
