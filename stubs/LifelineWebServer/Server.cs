// Stand-in for the LifelineWeb server: a small HTTP server on 127.0.0.1 that serves and stores the files
// under one folder, behind Basic authentication. Example use:
//   mono LifelineWebServer.exe 8085 /tmp/lifelineweb ann secret
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace LifelineWebServer
{
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;
        private readonly string authorization;

        public Server(int port, string folder, string user, string password)
        {
            this.folder = folder;
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public static void Main(string[] args)
        {
            new Server(int.Parse(args[0]), args[1], args[2], args[3]).Start();
            Console.WriteLine($"LifelineWeb stand-in on http://127.0.0.1:{args[0]}/ serving {args[1]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { Answer(listener.GetContext()); }
                    catch (Exception) when (!listener.IsListening) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var file = Path.Combine(folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
            if (request.Headers["Authorization"] != authorization)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"LifelineWeb\"");
            }
            else if (request.HttpMethod == "PUT")
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var stream = File.Create(file))
                    request.InputStream.CopyTo(stream);
            }
            else if (File.Exists(file))
            {
                var data = File.ReadAllBytes(file);
                response.ContentLength64 = data.Length;
                response.OutputStream.Write(data, 0, data.Length);
            }
            else
                response.StatusCode = 404;
            Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} {response.StatusCode}");
            response.Close();
        }
    }
}
