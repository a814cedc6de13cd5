// Stand-in for the update server, which cannot be had. It answers the three IUpdateServer calls
// that the update client's web service proxy makes, over plain HTTP on 127.0.0.1:
//   POST <url>GetAvailableUpdateInfo           body InstallationManifest.ToXml(), reply UpdateManifest.ToXml()
//   GET  <url>GetComponentDependencies?uid=&version=   reply ComponentDependencies.ToXml()
//   GET  <url>PingClientWS
// from a folder of offered components: one *.xml file per offer, an <Offer> holding an
// <UpdateComponent> (UID, Version, Resources, ...) and its <Dependencies>.
// Usage: mono UpdateServer.exe <offers folder> [url, default http://127.0.0.1:8731/]
// (offers/ holds an example offer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Galtalio.Services.Update.Shared;

namespace UpdateServer
{
    public class Offer
    {
        public UpdateComponent UpdateComponent;
        public List<ComponentDependency> Dependencies = new List<ComponentDependency>();
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            HttpListener listener = Start(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:8731/");
            Console.WriteLine("Update server stand-in listening on {0}", listener.Prefixes.First());
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on url and serves each request on a background thread until the
        /// listener is stopped.
        /// </summary>
        public static HttpListener Start(string offersFolder, string url)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    serve(context, offersFolder);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void serve(HttpListenerContext context, string offersFolder)
        {
            string reply;
            try
            {
                string method = context.Request.Url.Segments.Last();
                if (method == "GetAvailableUpdateInfo")
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    reply = getAvailableUpdateInfo(InstallationManifest.FromXml(body), loadOffers(offersFolder)).ToXml();
                }
                else if (method == "GetComponentDependencies")
                {
                    Guid uid = new Guid(context.Request.QueryString["uid"]);
                    string version = context.Request.QueryString["version"];
                    ComponentDependencies deps = new ComponentDependencies(uid, version);
                    Offer offer = loadOffers(offersFolder).FirstOrDefault(o => o.UpdateComponent.UID == uid && o.UpdateComponent.Version == version);
                    if (offer != null)
                    {
                        deps.Dependencies = offer.Dependencies;
                    }
                    reply = deps.ToXml();
                }
                else if (method == "PingClientWS")
                {
                    reply = "UpdateServer " + DateTime.UtcNow.ToString("o");
                }
                else
                {
                    context.Response.StatusCode = 404;
                    reply = "Unknown method " + method;
                }
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                reply = ex.Message;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// For each installed component, the newest offer of the same UID whose version is above
        /// the installed one, built from the installed component with the offered version and
        /// resources.
        /// </summary>
        private static UpdateManifest getAvailableUpdateInfo(InstallationManifest installed, List<Offer> offers)
        {
            UpdateManifest manifest = new UpdateManifest();
            foreach (InstallationComponent ic in installed.Components)
            {
                Offer newest = offers
                    .Where(o => o.UpdateComponent.UID == ic.UID && new Version(o.UpdateComponent.Version) > parseVersion(ic.Version))
                    .OrderByDescending(o => new Version(o.UpdateComponent.Version))
                    .FirstOrDefault();
                if (newest != null)
                {
                    UpdateComponent uc = new UpdateComponent(ic);
                    uc.Version = newest.UpdateComponent.Version;
                    uc.Resources = newest.UpdateComponent.Resources;
                    manifest.Components.Add(uc);
                }
            }
            return manifest;
        }

        /// <summary>
        /// An installed version that is no version number (such as "Install") is below every offer.
        /// </summary>
        private static Version parseVersion(string version)
        {
            Version parsed;
            return Version.TryParse(version, out parsed) ? parsed : null;
        }

        private static List<Offer> loadOffers(string offersFolder)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Offer));
            List<Offer> offers = new List<Offer>();
            foreach (string file in Directory.GetFiles(offersFolder, "*.xml"))
            {
                using (Stream stream = File.OpenRead(file))
                {
                    offers.Add((Offer)serializer.Deserialize(stream));
                }
            }
            return offers;
        }
    }
}
