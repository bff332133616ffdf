// Stand-in for the news servers: serves the JSON files of stubs/feeds/ (copied beside the program as
// feeds/) over HTTP on 127.0.0.1. The port is a setting: the environment variable NEWS_FEED_PORT, else 8931.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Stubs.FeedServer
{
    public sealed class FeedServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        private FeedServer(int port, string folder)
        {
            Port = port;
            this.folder = folder;
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
        }

        public int Port { get; private set; }

        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

        public static int ConfiguredPort
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("NEWS_FEED_PORT"), out port) ? port : 8931;
            }
        }

        /// <summary>Serves the files of the folder (default: feeds/ beside the program) by their path; the query is ignored.</summary>
        public static FeedServer Start(int port, string folder = null)
        {
            return new FeedServer(port, folder ?? Path.Combine(AppContext.BaseDirectory, "feeds"));
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var path = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                var response = context.Response;
                if (File.Exists(path))
                {
                    var body = File.ReadAllBytes(path);
                    response.ContentType = "application/json; charset=utf-8";
                    response.Headers["Cache-Control"] = "max-age=300";
                    response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }

                response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
