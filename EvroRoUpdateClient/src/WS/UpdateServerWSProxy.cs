/*
 * Sends each update-server request over HTTP through a fresh WebClient per call and turns the
 * reply text back into objects. The installation manifest goes up as a POST body, while the
 * dependency and ping requests are GETs that carry their arguments in the query string. The only
 * state kept between calls is the base url, fixed in the constructor.
 */
using System;
using System.Net;
using System.Text;
using Galtalio.Services.Update.Shared;

namespace Galtalio.Services.Update.Client.WS
{
    /// <summary>
    /// IUpdateServer over plain HTTP: each call goes to &lt;url&gt;&lt;method name&gt;, and the
    /// manifests and dependencies travel as their ToXml/FromXml text.
    /// </summary>
    internal class UpdateServerWSProxy : IUpdateServer
    {
        private string url;

        public UpdateServerWSProxy(string url)
        {
            // Without the trailing slash, the method name would be glued onto the last path
            // segment; with it, a base ending in /svc sends pings to /svc/PingClientWS.
            this.url = url.EndsWith("/") ? url : url + "/";
        }

        public IUpdateManifest GetAvailableUpdateInfo(IInstallationManifest installManifest)
        {
            using (WebClient client = newClient())
            {
                // The cast requires the InstallationManifest class; any other
                // IInstallationManifest implementation throws InvalidCastException before a
                // request is sent.
                string xml = client.UploadString(url + "GetAvailableUpdateInfo", ((InstallationManifest)installManifest).ToXml());
                return UpdateManifest.FromXml(xml);
            }
        }

        public ComponentDependencies GetComponentDependencies(Guid uid, string version)
        {
            using (WebClient client = newClient())
            {
                string xml = client.DownloadString(string.Format("{0}GetComponentDependencies?uid={1}&version={2}",
                    url, uid, Uri.EscapeDataString(version)));
                return ComponentDependencies.FromXml(xml);
            }
        }

        public string PingClientWS()
        {
            using (WebClient client = newClient())
            {
                return client.DownloadString(url + "PingClientWS");
            }
        }

        private WebClient newClient()
        {
            WebClient client = new WebClient();
            client.Encoding = Encoding.UTF8;
            client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
            return client;
        }
    }
}
