// Stand-in for the Cassini local web server, which cannot be had: only the members that EvroRo's
// WebFactory calls. It serves the files of the content folder over HTTP on the loopback address
// at the given port (0 picks a free one), a folder by its index.html; ASP.NET pages such as
// presenter.aspx are sent as they are, not run. A path that is no file of the folder is answered
// from the content database that dbContent holds, table Pages (Path, Data): see DBContent.cs.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Cassini
{
    public class Server
    {
        private int port;
        private string virtualPath;
        private string physicalPath;
        private HttpListener listener;
        private DBContent content;

        public Server(int port, string virtualPath, string physicalPath)
        {
            this.port = port;
            this.virtualPath = virtualPath;
            this.physicalPath = Path.GetFullPath(physicalPath.Replace('\\', Path.DirectorySeparatorChar));
        }

        public int Port
        {
            get { return port; }
        }

        public DBContent dbContent
        {
            get { return content; }
            set { content = value; }
        }

        public void Start()
        {
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + virtualPath);
            listener.Prefixes.Add("http://127.0.0.1:" + port + virtualPath);
            listener.Start();

            Thread thread = new Thread(listen);
            thread.IsBackground = true;
            thread.Start(listener);
        }

        public void Stop()
        {
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        private void listen(object state)
        {
            HttpListener l = (HttpListener)state;
            try
            {
                while (l.IsListening)
                {
                    HttpListenerContext context = l.GetContext();
                    ThreadPool.QueueUserWorkItem(serve, context);
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void serve(object state)
        {
            HttpListenerContext context = (HttpListenerContext)state;
            HttpListenerResponse response = context.Response;
            try
            {
                string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Substring(virtualPath.Length);
                string file = Path.GetFullPath(Path.Combine(physicalPath, relative.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar)));
                if (Directory.Exists(file))
                    file = Path.Combine(file, "index.html");

                byte[] body = null;
                if (file.StartsWith(physicalPath, StringComparison.OrdinalIgnoreCase) && File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                }
                else if (content != null)
                {
                    // A page of the content database, a folder by its index.html.
                    file = relative.Replace('\\', '/').Trim('/');
                    body = content.GetPage(file);
                    if (body == null)
                    {
                        file += "/index.html";
                        body = content.GetPage(file);
                    }
                }

                if (body == null)
                {
                    response.StatusCode = 404;
                }
                else
                {
                    response.ContentType = ContentType(file);
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
            catch (Exception)
            {
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".html":
                case ".htm":
                case ".aspx":
                    return "text/html; charset=utf-8";
                case ".js":
                    return "application/javascript";
                case ".css":
                    return "text/css";
                case ".xml":
                    return "text/xml";
                case ".png":
                    return "image/png";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".gif":
                    return "image/gif";
                case ".swf":
                    return "application/x-shockwave-flash";
                case ".zip":
                    return "application/zip";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
