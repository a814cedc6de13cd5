// Stand-in for the online content store that the viewer's catalog tab opens (setting galtalio_store).
// It sells nothing: it lists the packages of a local folder and offers each for install.
//   GET or POST <url>                    the catalog page; it answers the viewer's
//                                        window.external.CTVHandshake, and each Install button calls
//                                        window.external.InstallProduct(<Product><ProductUID/><Name/>
//                                        <Url/><Path/><Version/><Description/></Product>)
//   GET <url>packages/<file>             the package file itself
// A package is a file beside an <name>.xml holding its <Product> (ProductUID, Name, Path,
// Version, Description and File, the package's file name); Url is filled in by the store.
// Usage: mono Store.exe <packages folder> [url, default http://127.0.0.1:8088/]
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Store
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = Path.GetFullPath(args[0]);
            string url = args.Length > 1 ? args[1] : "http://127.0.0.1:8088/";

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("Store at " + url + " offering " + folder);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerResponse response = context.Response;
                try
                {
                    string path = context.Request.Url.AbsolutePath.Substring(new Uri(url).AbsolutePath.Length);
                    byte[] body;
                    if (path.StartsWith("packages/"))
                    {
                        string file = Path.Combine(folder, Path.GetFileName(Uri.UnescapeDataString(path)));
                        body = File.ReadAllBytes(file);
                        response.ContentType = "application/octet-stream";
                    }
                    else
                    {
                        body = Encoding.UTF8.GetBytes(Catalog(folder, url));
                        response.ContentType = "text/html; charset=utf-8";
                    }
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
                catch (IOException)
                {
                    response.StatusCode = 404;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    response.StatusCode = 500;
                }
                response.Close();
            }
        }

        public static string Catalog(string folder, string url)
        {
            StringBuilder items = new StringBuilder();
            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                XElement product = XElement.Load(file);
                XElement package = product.Element("File");
                package.Remove();
                product.Add(new XElement("Url", url + "packages/" + Uri.EscapeDataString(package.Value)));
                items.AppendFormat(
                    "<li data-product=\"{0}\"><b>{1}</b> {2}<br>{3}<br><button onclick=\"window.external.InstallProduct(this.parentNode.getAttribute('data-product'))\">Install</button></li>\n",
                    WebUtility.HtmlEncode(product.ToString(SaveOptions.DisableFormatting)),
                    WebUtility.HtmlEncode(product.Element("Name").Value),
                    WebUtility.HtmlEncode(product.Element("Version").Value),
                    WebUtility.HtmlEncode(product.Element("Description").Value));
            }
            return "<!DOCTYPE html>\n<html>\n<head>\n<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">\n<title>Catalog</title>\n</head>\n<body>\n"
                + "<h2>Content catalog</h2>\n<ul>\n" + items + "</ul>\n"
                + "<script>window.external.CTVHandshake(\"<ctv></ctv>\");</script>\n</body>\n</html>\n";
        }
    }
}
