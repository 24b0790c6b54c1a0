// Stands in for the viewer's content server: POST /qr {"qrcode":token} and /sns {"snscode":token} with x-api-key answer
// {url, name, name_suffix} for a token naming a file of the given folder, or an error status with {"message": ...};
// HEAD and GET /data/<file> answer that file's length and bytes. Written from the viewer's calls (ContentProperty, WWWClient).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ContentServer
{
    public sealed class ContentServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder, apiKey;
        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        /// <summary>Serves <paramref name="folder"/> on <paramref name="port"/> (0: a free port).</summary>
        public ContentServer(string folder, string apiKey, int port = 0)
        {
            this.folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            this.apiKey = apiKey;
            Port = port != 0 ? port : FreePort();
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            try { return ((IPEndPoint)l.LocalEndpoint).Port; } finally { l.Stop(); }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = listener.GetContext(); } catch (Exception) { return; }
                try { Answer(c.Request, c.Response); } catch (Exception e) { Console.Error.WriteLine(e); }
                finally { c.Response.Close(); }
            }
        }

        void Answer(HttpListenerRequest req, HttpListenerResponse res)
        {
            var path = req.Url.AbsolutePath;
            Console.WriteLine(req.HttpMethod + " " + path);
            if (req.HttpMethod == "POST" && (path == "/qr" || path == "/sns"))
            {
                if (req.Headers["x-api-key"] != apiKey) { Json(res, 403, "{\"message\":\"Forbidden\"}"); return; }
                string body;
                using (var r = new StreamReader(req.InputStream, Encoding.ASCII)) body = r.ReadToEnd();
                var m = Regex.Match(body, "\"" + (path == "/qr" ? "qrcode" : "snscode") + "\"\\s*:\\s*\"([^\"]*)\"");
                var token = m.Success ? m.Groups[1].Value : "";
                if (token == "" || token.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(Path.Combine(folder, token)))
                    Json(res, 404, "{\"message\":\"No house data for this code.\"}");
                else
                    Json(res, 200, "{\"url\":\"" + BaseUrl + "data/" + Uri.EscapeDataString(token) + "\",\"name\":\""
                        + Path.GetFileNameWithoutExtension(token) + "\",\"name_suffix\":\"\"}");
                return;
            }
            var file = path.StartsWith("/data/") ? Path.Combine(folder, Uri.UnescapeDataString(path.Substring(6))) : null;
            if ((req.HttpMethod == "GET" || req.HttpMethod == "HEAD") && file != null && Path.GetDirectoryName(file) == folder && File.Exists(file))
            {
                res.ContentType = "application/octet-stream";
                res.ContentLength64 = new FileInfo(file).Length;
                if (req.HttpMethod == "GET") using (var f = File.OpenRead(file)) f.CopyTo(res.OutputStream);
                return;
            }
            res.StatusCode = 404;
            var text = Encoding.ASCII.GetBytes("Not Found");
            res.ContentType = "text/plain";
            res.OutputStream.Write(text, 0, text.Length);
        }

        static void Json(HttpListenerResponse res, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            res.StatusCode = status;
            res.ContentType = "application/json";
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose() => listener.Close();

        /// <summary>ContentServer.exe FOLDER [PORT=8080] [API_KEY=the key in PCAppPrefs]; runs until Enter.</summary>
        static void Main(string[] args)
        {
            if (args.Length < 1) { Console.Error.WriteLine("usage: ContentServer.exe FOLDER [PORT] [API_KEY]"); Environment.Exit(2); }
            using (var s = new ContentServer(args[0], args.Length > 2 ? args[2] : DefaultApiKey, args.Length > 1 ? int.Parse(args[1]) : 8080))
            {
                Console.WriteLine("Serving " + args[0] + " at " + s.BaseUrl + " (Enter stops)");
                if (Console.ReadLine() == null) Thread.Sleep(Timeout.Infinite);
            }
        }

        public const string DefaultApiKey = "local-content-key";
    }
}
