/*
 * Runs TransferManager jobs end to end against a local HTTP server and a per-test folder that
 * holds the job database and the BITS job directory. The constructor builds the schema from the
 * packaged SQL script, picks a free port and starts a background listener thread. Each test
 * creates a manager on that database, queues jobs, and steps them with Process until they reach a
 * state. Some tests then open a second manager to see what was stored. The slow file is held
 * partway through on an event, so that a test can cancel a job while it is still transferring.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EvroRo.PackageTransfer;
using Xunit;

/// <summary>
/// Jobs through TransferManager as EvroRo's Portal sets it up, downloading through the BITS
/// stand-in from an HTTP server on 127.0.0.1 that serves /files/{name} and answers 404 for others.
/// </summary>
public class TransferManagerTests : IDisposable
{
    /// <summary>
    /// 300000 bytes counting 0 to 255 over and over, so a truncated or reordered download fails the
    /// byte comparison.
    /// </summary>
    private readonly byte[] package = Enumerable.Range(0, 300000).Select(i => (byte)i).ToArray();
    /// <summary>
    /// Requests for slow.zip block on this event after the first 1000 bytes until a test or Dispose
    /// sets it.
    /// </summary>
    private readonly ManualResetEvent releaseSlow = new ManualResetEvent(false);
    private readonly HttpListener server = new HttpListener();
    /// <summary>
    /// A new GUID makes a fresh folder for each test instance, so databases and downloads never mix
    /// between tests.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "ptm-" + Guid.NewGuid().ToString("N"));
    private readonly string baseUrl;
    private readonly string connectionString;

    public TransferManagerTests()
    {
        Directory.CreateDirectory(folder);
        // The BITS job directory is set through the environment, inside the test folder, so
        // Dispose removes it too.
        Environment.SetEnvironmentVariable("BITS_JOBS_DIR", Path.Combine(folder, "bits"));
        connectionString = "Data Source=" + Path.Combine(folder, "PackageTransferManager.s3db");
        using (SQLiteConnection cn = new SQLiteConnection(connectionString))
        {
            cn.Open();
            new SQLiteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PackageTransferManager.sql")), cn).ExecuteNonQuery();
        }

        // Binding to port 0 makes the system choose a free port, which is freed again for
        // HttpListener to use. Another program could take it in between.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        baseUrl = "http://127.0.0.1:" + port + "/files";
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        // The server loop runs on a background thread so it cannot keep the test process alive.
        new Thread(serve) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        // The event is released before the server closes, so a handler stuck on slow.zip can
        // finish rather than hold a pooled thread.
        releaseSlow.Set();
        server.Close();
        Directory.Delete(folder, true);
    }

    private void serve()
    {
        while (server.IsListening)
        {
            HttpListenerContext context;
            // GetContext throws once Close has run, and that ends the loop.
            try { context = server.GetContext(); }
            catch { return; }
            // Each request is answered on the thread pool, so a stalled slow.zip does not block
            // other requests.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    string path = context.Request.Url.AbsolutePath;
                    if (path == "/files/app.zip" || path == "/files/slow.zip")
                    {
                        // The full length is announced before any data is written, so a client
                        // stalled after 1000 bytes sees the download as incomplete, not finished.
                        context.Response.ContentLength64 = package.Length;
                        context.Response.OutputStream.Write(package, 0, 1000);
                        context.Response.OutputStream.Flush();
                        if (path == "/files/slow.zip")
                            releaseSlow.WaitOne();
                        context.Response.OutputStream.Write(package, 1000, package.Length - 1000);
                    }
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
                catch { }
            });
        }
    }

    private ITransferManager newManager()
    {
        ITransferManager mgr = new TransferManager();
        mgr.Initialize(connectionString);
        return mgr;
    }

    private ITransferJob queue(ITransferManager mgr, string file, Guid? productUid)
    {
        // The source and destination file names are the same, and the destination folder is left
        // to the manager.
        ITransferJob job = mgr.CreateJob(EPackageType.Application, "App (1.0)", baseUrl, file, file);
        job.ProductUID = productUid;
        job.Metadata = "<ComponentDependencies />";
        mgr.QueueJob(job);
        return job;
    }

    /// <summary>
    /// Calls Process as the views' timer does, until the job reaches one of the states.
    /// </summary>
    private void processUntil(ITransferManager mgr, ITransferJob job, params EJobState[] states)
    {
        // It polls at most 100 times with 100 ms pauses, about ten seconds, before the final
        // assertion reports the state reached.
        for (int i = 0; i < 100 && !states.Contains(job.State); i++)
        {
            mgr.Process();
            if (!states.Contains(job.State))
                Thread.Sleep(100);
        }
        Assert.Contains(job.State, states);
    }

    [Fact]
    public void QueuedJobDownloadsToItsDestination()
    {
        using (ITransferManager mgr = newManager())
        {
            ITransferJob job = queue(mgr, "app.zip", Guid.NewGuid());
            Assert.Equal(EJobState.Queued, job.State);

            // One Process call is enough to hand a queued job to BITS, which gives it a BITS id.
            mgr.Process();
            Assert.Equal(EJobState.Transferring, job.State);
            Assert.True(job.JobBITSUID.HasValue);

            processUntil(mgr, job, EJobState.Transferred, EJobState.Failed);
            Assert.Equal(EJobState.Transferred, job.State);
            // Both assertions hold only if Transferred and TransferComplete compare equal.
            Assert.Equal(EJobState.TransferComplete, job.State);
            Assert.Equal(100, job.Progress);
            Assert.Null(job.ErrorText);
            Assert.Equal(package, File.ReadAllBytes(Path.Combine(job.DestinationBaseUrl, job.DestinationFilename)));
            // Only the finished file is left in the destination folder, with no partial or
            // temporary files beside it.
            Assert.Single(Directory.GetFiles(job.DestinationBaseUrl));
        }
    }

    [Fact]
    public void MissingFileOnServerFailsWithItsError()
    {
        using (ITransferManager mgr = newManager())
        {
            ITransferJob job = queue(mgr, "missing.zip", Guid.NewGuid());

            processUntil(mgr, job, EJobState.Transferred, EJobState.Failed);

            Assert.Equal(EJobState.Failed, job.State);
            // The server's 404 reaches the job's error text after a fixed prefix, and nothing is
            // left on disk.
            Assert.StartsWith("BITS Download Job Failed - ", job.ErrorText);
            Assert.Contains("404", job.ErrorText);
            Assert.Empty(Directory.GetFiles(job.DestinationBaseUrl));
        }
    }

    [Fact]
    public void JobsPersistForASecondManager()
    {
        Guid productUid = Guid.NewGuid();
        Guid downloaded, failed;
        using (ITransferManager mgr = newManager())
        {
            ITransferJob job = queue(mgr, "app.zip", productUid);
            processUntil(mgr, job, EJobState.Transferred);
            downloaded = job.PackageUID;
            // A null product UID is allowed. GetJobByProductUID can then find only the other job.
            job = queue(mgr, "missing.zip", null);
            processUntil(mgr, job, EJobState.Failed);
            failed = job.PackageUID;
        }

        // A second manager on the same database reads the jobs back with their state, product,
        // name and type.
        using (ITransferManager mgr = newManager())
        {
            ITransferJob job = mgr.GetJob(downloaded);
            Assert.Equal(EJobState.Transferred, job.State);
            Assert.Equal(productUid, job.ProductUID);
            Assert.Equal("App (1.0)", job.Name);
            Assert.Equal(EPackageType.Application, job.PackageType);
            Assert.True(File.Exists(Path.Combine(job.DestinationBaseUrl, job.DestinationFilename)));

            Assert.Equal(downloaded, mgr.GetJobByProductUID(productUid).PackageUID);
            Assert.Null(mgr.GetJobByProductUID(Guid.NewGuid()));
            Assert.Equal(EJobState.Failed, mgr.GetJob(failed).State);

            // With true the list includes the failed job, and with false it leaves it out. Both
            // lists follow the order in which the jobs were queued.
            Assert.Equal(new[] { downloaded, failed }, mgr.GetJobs(true).Select(j => j.PackageUID));
            Assert.Equal(new[] { downloaded }, mgr.GetJobs(false).Select(j => j.PackageUID));
        }
    }

    [Fact]
    public void DeleteJobRemovesItsFilesAndRecord()
    {
        using (ITransferManager mgr = newManager())
        {
            ITransferJob job = queue(mgr, "app.zip", Guid.NewGuid());
            processUntil(mgr, job, EJobState.Transferred);
            string folder = job.DestinationBaseUrl;
            Guid packageUid = job.PackageUID;

            mgr.DeleteJob(job);

            Assert.False(Directory.Exists(folder));
            Assert.False(job.IsValid);
            Assert.Null(mgr.GetJob(packageUid));

            // A job that never reached BITS has no BITS id and no folder.
            ITransferJob queued = queue(mgr, "app.zip", null);
            // The queued job is committed first, so the delete acts on a stored record.
            mgr.Commit();
            mgr.DeleteJob(queued);
            Assert.Empty(mgr.GetJobs(true));
        }

        // A fresh manager finds neither job, so both deletions reached the database.
        using (ITransferManager mgr = newManager())
            Assert.Empty(mgr.GetJobs(true));
    }

    [Fact]
    public void CommitThatFailsKeepsTheChangesForTheNextCommit()
    {
        using (ITransferManager mgr = new TransferManager())
        {
            // A one-second default timeout makes the commit give up quickly while another
            // connection holds the database.
            mgr.Initialize(connectionString + ";Default Timeout=1");
            queue(mgr, "app.zip", null);
            // A reader of the same database (the other program) holds it while the commit runs.
            using (SQLiteConnection reader = new SQLiteConnection(connectionString))
            {
                reader.Open();
                // Inside this transaction the SELECT takes a read lock that blocks the manager's
                // write until the reader is disposed.
                using (reader.BeginTransaction(true))
                {
                    new SQLiteCommand("SELECT COUNT(*) FROM Package", reader).ExecuteScalar();
                    Assert.ThrowsAny<Exception>(() => mgr.Commit());
                }
            }
            // With the reader gone, the same pending changes are written. The new manager then
            // finds the one job, so the failed commit lost nothing.
            mgr.Commit();
        }

        using (ITransferManager mgr = newManager())
            Assert.Single(mgr.GetJobs(true));
    }

    [Fact]
    public void CancelJobStopsTheTransfer()
    {
        using (ITransferManager mgr = newManager())
        {
            ITransferJob job = queue(mgr, "slow.zip", Guid.NewGuid());
            // The server holds slow.zip after 1000 bytes, so the job is still transferring when it
            // is cancelled.
            mgr.Process();
            Assert.Equal(EJobState.Transferring, job.State);

            mgr.CancelJob(job);

            Assert.Equal(EJobState.Failed, job.State);
            Assert.Equal("Job Cancelled.", job.ErrorText);
            Assert.Empty(Directory.GetFiles(job.DestinationBaseUrl));
            // After the rest of the file is released, another Process call must not bring the
            // cancelled job back.
            releaseSlow.Set();
            mgr.Process();
            Assert.Equal(EJobState.Failed, job.State);
        }
    }
}
