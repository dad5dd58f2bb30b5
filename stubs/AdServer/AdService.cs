// A stand-in for the vendor's ad service, not its code: hermes (the ad list), the ad images, oracle (the session
// stats) and the speed-test payload, served on 127.0.0.1 with HttpListener, from a folder of ad images.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace AdServer
{
    public class AdService : IDisposable
    {
        const int payloadSize = 4096;
        readonly HttpListener listener = new HttpListener();
        readonly string folder;
        readonly bool slow;
        public readonly string Url, SessionsFile;
        /// <summary>Every request served, as "METHOD path".</summary>
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();

        /// <summary>Serves the images in the folder and keeps the posted sessions in the file beside it,
        /// named after it. When slow, the speed-test payload comes at about 4 KB a second.</summary>
        public AdService(string folder, int port, bool slow = false)
        {
            this.folder = Path.GetFullPath(folder);
            this.slow = slow;
            Url = "http://127.0.0.1:" + port;
            SessionsFile = this.folder.TrimEnd(Path.DirectorySeparatorChar) + "-sessions.txt";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: AdServer.exe <folder of ad images> <port> [--slow]");
                return;
            }
            var service = new AdService(args[0], int.Parse(args[1]), args.Contains("--slow"));
            Console.WriteLine("Ad service stand-in on " + service.Url + ", serving " + service.folder);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            listener.Close();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            Requests.Enqueue(request.HttpMethod + " " + path);
            try
            {
                if (path == "/api/v4/hermes")
                {
                    var ads = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
                    if (ads.Length == 0)
                        response.StatusCode = 204;
                    else
                        Send(response, Encoding.UTF8.GetBytes("[" + string.Join(",", ads.Select(ad => "\"" + Url + "/ads/" + Uri.EscapeDataString(ad) + "\"")) + "]"));
                }
                else if (path.StartsWith("/ads/") && File.Exists(Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(path)))))
                {
                    Send(response, File.ReadAllBytes(Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(path)))));
                }
                else if (path == "/api/v4/sessions" && request.HttpMethod == "POST")
                {
                    var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd().Replace("\n", " ");
                    Console.WriteLine("oracle received: " + body);
                    lock (Requests)
                        File.AppendAllText(SessionsFile, body + "\n");
                }
                else if (path == "/api/v4/speedtest")
                {
                    var payload = new byte[payloadSize];
                    if (!slow)
                        Send(response, payload);
                    else
                    {
                        response.ContentLength64 = payload.Length;
                        for (int sent = 0; sent < payload.Length; sent += 1024)
                        {
                            Thread.Sleep(250);
                            response.OutputStream.Write(payload, sent, 1024);
                            response.OutputStream.Flush();
                        }
                    }
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Ad service stand-in: " + request.HttpMethod + " " + path + " failed: " + e.Message);
            }
            finally
            {
                response.Close();
            }
        }

        static void Send(HttpListenerResponse response, byte[] body)
        {
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
