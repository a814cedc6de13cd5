/*
 * The constructor copies the content folder under a new temp Root, starts Server on it and an
 * HttpListener on a free loopback port, and leaves a background thread in Answer. Prepare runs
 * before Open: it rewrites the copied pages so each window.external method posts its name and
 * arguments to that listener synchronously and returns the reply text. Open runs headless Chromium
 * under a 60-second timeout and returns the dumped DOM; Dispose stops both servers and deletes
 * Root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Serves a copy of the shipped content folder with the web server stand-in and opens its pages
/// in headless Chromium. Each page gets a window.external whose calls come to Handle here, in
/// order, and whose return values Handle gives.
/// </summary>
public class Browser : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "pages-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Each entry is the method name followed by its decoded arguments; lock Calls before reading
    /// it while a page may still call.
    /// </summary>
    public readonly List<string[]> Calls = new List<string[]>();
    /// <summary>
    /// Tests replace this; the default answers every call with an empty string.
    /// </summary>
    public Func<string[], string> Handle = call => "";
    public readonly Cassini.Server Server;
    private readonly HttpListener external = new HttpListener();
    private readonly string externalUrl;

    public Browser()
    {
        foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content"), "*", SearchOption.AllDirectories))
        {
            string copy = Root + file.Substring(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content").Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Server = new Cassini.Server(0, "/", Root);
        Server.dbContent = new Cassini.DBContent();
        Server.Start();

        externalUrl = "http://127.0.0.1:" + FreePort() + "/";
        external.Prefixes.Add(externalUrl);
        external.Start();
        // A background thread does not keep the test process alive.
        new Thread(Answer) { IsBackground = true }.Start();
    }

    public string Url
    {
        get { return "http://localhost:" + Server.Port; }
    }

    public static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Gives every page of the copy the test's window.external, and adds a script at the end of the
    /// given page.
    /// </summary>
    public void Prepare(string page, string script)
    {
        string methods = string.Join(",", new[] { "InitializeRTESession", "LMSInitialize", "LMSCommit", "WizardFinished", "CTVHandshake", "InstallProduct" }
            .Select(m => m + ": function () { return call('" + m + "', arguments); }"));
        // The false passed to open makes the request synchronous, so a method returns the reply as
        // its value: LMSInitialize('', 'x') sends LMSInitialize&&x, which Answer splits into
        // LMSInitialize, an empty string and x.
        string fake = "<script>window.external = (function () { function call(name, args) { var x = new XMLHttpRequest(), a = [name];"
            + " for (var i = 0; i < args.length; i++) a.push(encodeURIComponent(args[i]));"
            + " x.open('POST', '" + externalUrl + "', false); x.send(a.join('&')); return x.responseText; }"
            + " return { " + methods + " }; })();</script>";
        // Every .htm or .html file plus presenter.aspx gets the stub, but only where the literal
        // <head> appears.
        foreach (string file in Directory.GetFiles(Root, "*.htm*", SearchOption.AllDirectories).Concat(new[] { Path.Combine(Root, "presenter.aspx") }))
            File.WriteAllText(file, File.ReadAllText(file).Replace("<head>", "<head>" + fake));
        string path = Path.Combine(Root, page);
        // Added before </body>, the script runs after the page's own markup is parsed.
        File.WriteAllText(path, File.ReadAllText(path).Replace("</body>", "<script>" + script + "</script></body>"));
    }

    /// <summary>
    /// Opens the page and returns the DOM it ends with.
    /// </summary>
    public string Open(string path)
    {
        string profile = Path.Combine(Root, "profile");
        // timeout ends Chromium after 60 seconds; the virtual time budget lets page timers run 10
        // virtual seconds before --dump-dom prints the DOM to standard output. The profile lives
        // under Root and goes with it.
        ProcessStartInfo psi = new ProcessStartInfo("timeout", "60 chromium"
            + " --headless --no-sandbox --disable-gpu --disable-background-networking --disable-component-update --disable-sync"
            + " --no-first-run --user-data-dir=" + profile + " --virtual-time-budget=10000 --dump-dom " + Url + path)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using (Process chromium = Process.Start(psi))
        {
            chromium.ErrorDataReceived += (s, e) => { };
            // Standard error is drained in the background so a full pipe cannot stall Chromium
            // while standard output is read to its end.
            chromium.BeginErrorReadLine();
            string dom = chromium.StandardOutput.ReadToEnd();
            if (!chromium.WaitForExit(60000))
                chromium.Kill();
            return dom;
        }
    }

    private void Answer()
    {
        while (true)
        {
            HttpListenerContext context = external.GetContext();
            string[] call = new StreamReader(context.Request.InputStream).ReadToEnd().Split('&').Select(Uri.UnescapeDataString).ToArray();
            string reply;
            // Under the lock calls are handled one at a time, each listed before its reply is
            // computed.
            lock (Calls)
            {
                Calls.Add(call);
                reply = Handle(call);
            }
            byte[] body = Encoding.UTF8.GetBytes(reply ?? "");
            // The page comes from the server's port, another origin, so the reply needs this
            // header for the page to read it.
            context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        external.Close();
        Server.dbContent.CloseDBConn();
        Server.Stop();
        // A file still in use leaves Root behind instead of failing the test.
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
