// Stand-in for the support team's upload server, which is not to be had here. It listens on
// 127.0.0.1 at the given port and takes POST /Internal/UploadErrorReport?username=...&type=...
// as WebClient.UploadFile sends it (multipart/form-data, one file). The file's content is
// stored in the given folder under the name "<username>_<type>", and the answer is 200; any
// other path answers 404.
// Usage: mono UploadServer.exe PORT FOLDER
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UploadServer
{
    public static class Program
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Upload server listening on 127.0.0.1:" + args[0] + ", storing in " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string folder)
        {
            Directory.CreateDirectory(folder);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Thread thread = new Thread(delegate () { Serve(listener, folder); });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Serve(HttpListener listener, string folder)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                HttpListenerRequest request = context.Request;
                try
                {
                    if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/Internal/UploadErrorReport")
                    {
                        string name = request.QueryString["username"] + "_" + request.QueryString["type"];
                        File.WriteAllBytes(Path.Combine(folder, string.Join("_", name.Split(Path.GetInvalidFileNameChars()))), FileContent(request));
                        context.Response.StatusCode = 200;
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        // The content of the one file in a multipart/form-data body: from the blank line after
        // the part's headers to the boundary that follows.
        private static byte[] FileContent(HttpListenerRequest request)
        {
            string boundary = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + "boundary=".Length).Trim('"');
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string text = Latin1.GetString(body.ToArray());
            int start = text.IndexOf("\r\n\r\n", text.IndexOf(boundary)) + 4;
            int end = text.IndexOf("\r\n" + boundary, start);
            return Latin1.GetBytes(text.Substring(start, end - start));
        }
    }
}
