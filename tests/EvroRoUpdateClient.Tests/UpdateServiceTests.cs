/*
 * Exercises the update client against a fresh SQLite database and temp folder for each test. The
 * constructor builds the schema from UpdateClient.sql and points the shared DataMgr.Instance at
 * that database. It also writes a Manifest.xml listing installed application, content and updater
 * components; the service reads it from root and downloads into root/Downloads. QueueDownloaded
 * skips the real download by rewriting the queued job as downloaded and creating its folders.
 * Install runs installation on a worker task and collects status callbacks until a final one
 * arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using EvroRo.Update.Client;
using EvroRo.Update.Client.Data;
using Galtalio.Services.Update.Shared;
using Xunit;

public class UpdateServiceTests : IDisposable
{
    /// <summary>
    /// Static, so all tests share these component IDs; each test's own database and manifest keep
    /// them apart.
    /// </summary>
    static readonly Guid AppUid = Guid.NewGuid(), CourseUid = Guid.NewGuid(), UpdaterUid = Guid.NewGuid(), NewUid = Guid.NewGuid();
    /// <summary>
    /// A random name gives each test instance a distinct root, which Dispose removes.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly UpdateService service = new UpdateService();

    public UpdateServiceTests()
    {
        Directory.CreateDirectory(Path.Combine(root, "app"));
        string db = Path.Combine(root, "updates.s3db");
        using (var con = new SQLiteConnection("data source=" + db))
        {
            con.Open();
            // The schema script is read from the test output folder and run as one command.
            new SQLiteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateClient.sql")), con).ExecuteNonQuery();
        }
        // DataMgr is a singleton, so this assignment is what ties every data call in the test to
        // this database.
        DataMgr.Instance.SqlConnectionString = "data source=" + db;
        // The application entry carries a Standard license and an \app path. The content entry has
        // status None and no path, and the updater has no license at all. The update check and
        // content install tests depend on these values.
        File.WriteAllText(Path.Combine(root, "Manifest.xml"), "<Manifest><Components>"
            + Component(AppUid, "APPLICATION", "1.0.0.0", "<Status>Standard</Status><SerialNumber>S-1</SerialNumber>", @"\app")
            + Component(CourseUid, "CONTENT", "1.0", "<Status>None</Status>")
            + Component(UpdaterUid, "UPDATER", "1.0", "") + "</Components></Manifest>");
        service.ManifestRoot = root;
        service.DownloadRoot = Path.Combine(root, "Downloads");
    }

    public void Dispose()
    {
        // An IOException while deleting is ignored so teardown doesn't fail a test; other
        // exceptions still surface.
        try { Directory.Delete(root, true); } catch (IOException) { }
    }

    static string Component(Guid uid, string type, string version, string license, string path = null)
    {
        // Name and Type both receive the type string, and the Path element is written only when a
        // path is given.
        return string.Format("<Component><UID>{0}</UID><Name>{1}</Name><Type>{1}</Type><Version>{2}</Version>"
            + "<InstallationDate>2009-01-02T03:04:05</InstallationDate><LicenseInfo>{3}</LicenseInfo>{4}</Component>",
            uid, type, version, license, path == null ? "" : "<Path>" + path + "</Path>");
    }

    static UpdateComponent Update(Guid uid, string type, string version, int seqNum, params string[] resources)
    {
        var uc = new UpdateComponent { UID = uid, Name = type, Type = type, Version = version, VersionBase = "1.0.0.0", SeqNum = seqNum };
        foreach (string r in resources)
        {
            string[] typeName = r.Split(':');
            uc.Resources.Add(new UpdateComponentResource { UID = Guid.NewGuid(), Type = typeName[0], BaseUrl = "files",
                Filename = typeName[1], LocalFilename = typeName[1], Filesize = 3, SeqNum = uc.Resources.Count + 1 });
        }
        return uc;
    }

    static UpdateManifest Manifest(params UpdateComponent[] components)
    {
        var m = new UpdateManifest();
        m.Components.AddRange(components);
        return m;
    }

    // Queues the manifest, stores it as downloaded and returns the folder its files go in.
    string QueueDownloaded(UpdateManifest manifest, string jobState = "DOWNLOADED")
    {
        service.QueueUpdate(manifest);
        // The state is read through a new UpdateService, so it reflects what was stored rather
        // than this instance.
        UpdateServiceState state = new UpdateService().CurrentState;
        Guid downloadUid = Guid.NewGuid();
        // Rewrites the job with the same ID, UID and creation date but a new download UID and the
        // given state; installation finds its files through that download UID.
        DataMgr.Instance.SaveUpdateJob(new UpdateJob(state.JobID, state.JobUID, downloadUid, jobState, state.CreatedDate));
        string folder = Path.Combine(service.DownloadRoot, downloadUid.ToString());
        foreach (UpdateComponent c in manifest.Components)
        {
            // One folder per component UID, where install looks for that component's resource
            // files.
            Directory.CreateDirectory(Path.Combine(folder, c.UID.ToString()));
        }
        return folder;
    }

    List<InstallationStatusEventArgs> Install()
    {
        // A concurrent queue, because callbacks may arrive on threads other than the test's.
        var events = new ConcurrentQueue<InstallationStatusEventArgs>();
        var done = new ManualResetEventSlim();
        service.InstallationStatusCallback += (s, e) =>
        {
            events.Enqueue(e);
            // Any status other than Progress is final and releases the wait.
            if (e.Status != InstallationCallbackStatus.Progress) done.Set();
        };
        // Starting the install only begins the work. The final callback can come later, hence the
        // separate wait of up to 30 seconds.
        Task.Run(() => service.InitiateInstallationProcess()).Wait();
        Assert.True(done.Wait(30000));
        // Gives callbacks raised just after the final status time to reach the queue before it is
        // copied.
        Thread.Sleep(200);
        return events.ToList();
    }

    [Fact]
    public void CheckForUpdatesSendsLicensedComponentsAndGetsNewerOffersWithDependencies()
    {
        string offers = Directory.CreateDirectory(Path.Combine(root, "offers")).FullName;
        // Each offer is serialized to its own XML file in the folder the update server reads. A
        // non-empty dependsOn adds a dependency on that UID at version 1.0.
        Action<string, UpdateComponent, Guid> offer = (name, uc, dependsOn) =>
        {
            var o = new UpdateServer.Offer { UpdateComponent = uc };
            if (dependsOn != Guid.Empty) o.Dependencies.Add(new ComponentDependency { UID = dependsOn, Version = "1.0" });
            using (var file = File.Create(Path.Combine(offers, name + ".xml"))) new XmlSerializer(typeof(UpdateServer.Offer)).Serialize(file, o);
        };
        // Two application offers: 1.2 depends on the updater, 1.1 depends on nothing.
        offer("app12", Update(AppUid, "APPLICATION", "1.2.0.0", 1, "GENERIC:app.zip"), UpdaterUid);
        offer("app11", Update(AppUid, "APPLICATION", "1.1.0.0", 1, "GENERIC:old.zip"), Guid.Empty);
        offer("course", Update(CourseUid, "CONTENT", "2.0", 2, "GENERIC:course.zip"), Guid.Empty);
        offer("updater", Update(UpdaterUid, "UPDATER", "1.0", 3, "PROCESS_EXE:setup.exe"), Guid.Empty);

        HttpListener server = UpdateServer.Program.Start(offers, ConfigurationManager.AppSettings["update_server_url"]);
        try
        {
            IUpdateService updateService = service;
            IUpdateManifest manifest = updateService.CheckForUpdates();

            // Only the application comes back. The updater offer matches the installed 1.0, and
            // the content component is listed with license status None.
            UpdateComponent app = Assert.Single(manifest.Components);
            Assert.Equal(AppUid, app.UID);
            Assert.Equal("1.2.0.0", app.Version);
            Assert.Equal("1.0.0.0", app.VersionBase);
            Assert.Equal("app.zip", Assert.Single(app.Resources).LocalFilename);

            // Dependencies are fetched separately by UID and version, and return the updater named
            // in the 1.2 offer.
            ComponentDependencies deps = updateService.GetComponentDependencies(app.UID, app.Version);
            Assert.Equal(UpdaterUid, Assert.Single(deps.Dependencies).UID);
        }
        finally
        {
            // Closed in finally, so the listener is released even when an assertion fails.
            server.Close();
        }
    }

    [Fact]
    public void QueueUpdateStoresTheJobAndRefusesASecondWhileItIsOpen()
    {
        Guid jobUid = service.QueueUpdate(Manifest(Update(AppUid, "APPLICATION", "1.2.0.0", 1, "GENERIC:a.txt", "GENERIC:b.txt")));

        UpdateServiceState state = service.CurrentState;
        Assert.Equal(jobUid, state.JobUID);
        Assert.Equal("DOWNLOADQUEUED", state.JobState);
        using (var ds = new UpdateClientDataSet())
        {
            DataMgr.Instance.UpdateClientDataSet_GetCompleteUpdateJob(ds, state.JobID);
            // VersionB holds the offered target version, and the resource rows keep the order
            // a.txt, b.txt.
            UpdateClientDataSet.JobComponentRow component = ds.UpdateJob.FindByJobID(state.JobID).GetJobComponentRows().Single();
            Assert.Equal("1.2.0.0", component.VersionB);
            Assert.Equal(new[] { "a.txt", "b.txt" }, component.GetComponentResourceRows().Select(r => r.LocalFilename));
        }

        // A brand-new service instance still refuses, so the open job is found in the database,
        // not held by the first instance.
        Assert.Throws<UpdateServiceException>(() => new UpdateService().QueueUpdate(Manifest(Update(AppUid, "APPLICATION", "1.3.0.0", 1))));
    }

    [Fact]
    public void AJobSavedWithoutADownloadIdReadsBackWithoutOneAndIsCleanedUp()
    {
        service.QueueUpdate(Manifest(Update(AppUid, "APPLICATION", "1.2.0.0", 1, "GENERIC:a.txt")));
        UpdateServiceState state = new UpdateService().CurrentState;
        // A null download UID with state FAILED: a finished job that never got a download folder.
        DataMgr.Instance.SaveUpdateJob(new UpdateJob(state.JobID, state.JobUID, null, "FAILED", state.CreatedDate));
        Directory.CreateDirectory(service.DownloadRoot);

        Assert.Null(DataMgr.Instance.GetUpdateJob(state.JobID).JobDownloadUID);
        service.Cleanup();
        // DownloadRoot itself survives cleanup of a job that has no folder under it.
        Assert.True(Directory.Exists(service.DownloadRoot));
        using (var ds = new UpdateClientDataSet())
        {
            // A null job ID loads every job, which the Single calls in the other tests rely on.
            // The finished job's component rows are gone after Cleanup.
            DataMgr.Instance.UpdateClientDataSet_GetCompleteUpdateJob(ds, null);
            Assert.Empty(ds.JobComponent);
        }
    }

    [Fact]
    public void NewRowsSavedTogetherReadBackWithTheirParents()
    {
        using (var ds = new UpdateClientDataSet())
        {
            // The job, component, resource and backup rows are all new. Each child takes its
            // parent's in-memory ID before the single Update call.
            var job = (UpdateClientDataSet.UpdateJobRow)ds.UpdateJob.NewRow();
            job.JobUID = Guid.NewGuid().ToString();
            job.JobState = "DOWNLOADQUEUED";
            job.CreatedDate = DateTime.Now;
            ds.UpdateJob.Rows.Add(job);
            var component = (UpdateClientDataSet.JobComponentRow)ds.JobComponent.NewRow();
            component.JobID = job.JobID;
            component.ComponentUID = AppUid.ToString();
            component.ComponentType = component.ComponentState = "APPLICATION";
            ds.JobComponent.Rows.Add(component);
            var resource = (UpdateClientDataSet.ComponentResourceRow)ds.ComponentResource.NewRow();
            resource.ComponentID = component.ComponentID;
            resource.ResourceUID = Guid.NewGuid().ToString();
            resource.ResourceType = resource.ResourceState = "GENERIC";
            ds.ComponentResource.Rows.Add(resource);
            ds.ResourceBackup.AddResourceBackupRow(Guid.NewGuid().ToString(), resource, "a.txt", "app", "Backups");
            DataMgr.Instance.UpdateClientDataSet_Update(ds);
        }

        using (var ds = new UpdateClientDataSet())
        {
            DataMgr.Instance.UpdateClientDataSet_GetCompleteUpdateJob(ds, null);
            // Reading back through the whole chain shows the save wrote parents first and carried
            // their database keys into the child rows.
            Assert.Equal("a.txt", ds.UpdateJob.Single().GetJobComponentRows().Single().GetComponentResourceRows().Single()
                .GetResourceBackupRows().Single().Filename);
        }
    }

    [Fact]
    public void ASaveThatFailsIsWrittenByTheNextSave()
    {
        service.QueueUpdate(Manifest(Update(AppUid, "APPLICATION", "1.2.0.0", 1, "GENERIC:a.txt")));
        // Default Timeout is the SQLite command timeout in seconds; 1 makes the blocked save fail
        // quickly instead of waiting.
        DataMgr.Instance.SqlConnectionString += ";Default Timeout=1";
        using (var ds = new UpdateClientDataSet())
        {
            DataMgr.Instance.UpdateClientDataSet_GetCompleteUpdateJob(ds, null);
            ds.UpdateJob.Single().JobState = "INSTALLING";
            ds.ResourceBackup.AddResourceBackupRow(Guid.NewGuid().ToString(), ds.ComponentResource.Single(), "a.txt", "app", "Backups");
            // A reader of the same database holds it while the save commits.
            using (var reader = new SQLiteConnection(DataMgr.Instance.SqlConnectionString))
            {
                reader.Open();
                // BeginTransaction(true) defers the lock. The SELECT then takes a read lock that
                // the writer cannot commit past.
                using (reader.BeginTransaction(true))
                {
                    new SQLiteCommand("SELECT COUNT(*) FROM UpdateJob", reader).ExecuteScalar();
                    // The failure surfaces as a DataMgrException rather than a raw SQLite error.
                    Assert.Throws<DataMgrException>(() => DataMgr.Instance.UpdateClientDataSet_Update(ds));
                }
            }
            // Saving the same dataset again, once the reader has closed, writes both changes. A
            // failed save must therefore leave the rows' pending changes in place.
            DataMgr.Instance.UpdateClientDataSet_Update(ds);
        }

        using (var ds = new UpdateClientDataSet())
        {
            DataMgr.Instance.UpdateClientDataSet_GetCompleteUpdateJob(ds, null);
            Assert.Equal("INSTALLING", ds.UpdateJob.Single().JobState);
            Assert.Single(ds.ResourceBackup);
        }
    }

    [Fact]
    public void InstallCopiesFilesWithBackupsAndRunsResourceWorkers()
    {
        File.WriteAllText(Path.Combine(root, "app", "app.txt"), "old");
        string folder = QueueDownloaded(Manifest(Update(AppUid, "APPLICATION", "1.2.0.0", 1, "GENERIC:app.txt"),
            Update(NewUid, "CONTENT", "1.0", 2, "PROCESS_DLL:worker.dll")));
        File.WriteAllText(Path.Combine(folder, AppUid.ToString(), "app.txt"), "new");
        // A copy of this test assembly serves as the PROCESS_DLL resource, so the installer loads
        // TestResourceWorker from it.
        File.Copy(typeof(TestResourceWorker).Assembly.Location, Path.Combine(folder, NewUid.ToString(), "worker.dll"));

        List<InstallationStatusEventArgs> events = Install();

        Assert.Equal(InstallationCallbackStatus.Completed, events.Last(e => e.Status != InstallationCallbackStatus.Progress).Status);
        // The worker's status text arrives as a Progress event.
        Assert.Contains(events, e => e.Status == InstallationCallbackStatus.Progress && e.Text == "worker ran");
        Assert.Equal("new", File.ReadAllText(Path.Combine(root, "app", "app.txt")));
        // The old content of the overwritten file lands in a Backups folder inside the component's
        // download folder.
        Assert.Equal("old", File.ReadAllText(Path.Combine(folder, AppUid.ToString(), "Backups", "app.txt")));
        // The worker receives its download folder as ComponentFolder and root as InstallFolder.
        // Backslashes become slashes before comparing.
        Assert.Equal(Path.Combine(folder, NewUid.ToString()), File.ReadAllText(Path.Combine(root, "worker.log")).Replace('\\', '/'));
        // Manifest.xml is copied under the download folder's Backups.
        Assert.True(File.Exists(Path.Combine(folder, "Backups", "Manifest.xml")));
        // A null state means no job remains open after a completed install.
        Assert.Null(new UpdateService().CurrentState);
        using (var ds = new UpdateClientDataSet())
        {
            DataMgr.Instance.UpdateClientDataSet_GetCompleteUpdateJob(ds, null);
            Assert.Equal("INSTALLED", ds.UpdateJob.Single().JobState);
            // There is one backup row, for the application file; the worker names no files to back
            // up.
            Assert.Single(ds.ResourceBackup);
        }
    }

    [Fact]
    public void FailingInstallRestoresTheBackupsAndMarksTheJobFailed()
    {
        File.WriteAllText(Path.Combine(root, "app", "app.txt"), "old");
        // missing.txt is listed but never placed in the download folder, so its copy fails after
        // app.txt has already been replaced.
        string folder = QueueDownloaded(Manifest(Update(AppUid, "APPLICATION", "1.2.0.0", 1, "GENERIC:app.txt", "GENERIC:missing.txt")));
        File.WriteAllText(Path.Combine(folder, AppUid.ToString(), "app.txt"), "new");

        List<InstallationStatusEventArgs> events = Install();

        InstallationStatusEventArgs result = events.Last(e => e.Status != InstallationCallbackStatus.Progress);
        Assert.Equal(InstallationCallbackStatus.Error, result.Status);
        Assert.Contains("missing.txt", result.Text);
        // app.txt is back to its old content, restored from the backup.
        Assert.Equal("old", File.ReadAllText(Path.Combine(root, "app", "app.txt")));
        using (var ds = new UpdateClientDataSet())
        {
            DataMgr.Instance.UpdateClientDataSet_GetCompleteUpdateJob(ds, null);
            Assert.Equal("FAILED", ds.UpdateJob.Single().JobState);
            Assert.Equal("FAILED", ds.JobComponent.Single().ComponentState);
        }
    }

    [Fact]
    public void FailingContentInstallRestoresTheOverwrittenFiles()
    {
        // The course entry in Manifest.xml has no Path, so its files go straight into root.
        File.WriteAllText(Path.Combine(root, "course.txt"), "old");
        string folder = QueueDownloaded(Manifest(Update(CourseUid, "CONTENT", "2.0", 1, "GENERIC:course.txt", "GENERIC:missing.txt")));
        File.WriteAllText(Path.Combine(folder, CourseUid.ToString(), "course.txt"), "new");

        Assert.Equal(InstallationCallbackStatus.Error, Install().Last(e => e.Status != InstallationCallbackStatus.Progress).Status);
        Assert.Equal("old", File.ReadAllText(Path.Combine(root, "course.txt")));
    }

    [Fact]
    public void InstallRefusesAJobNotDownloadedAndFailsOneWithoutItsFolder()
    {
        service.QueueUpdate(Manifest(Update(AppUid, "APPLICATION", "1.2.0.0", 1, "GENERIC:app.txt")));
        // A job still in DOWNLOADQUEUED is refused at once with an exception, before any callback.
        Assert.Throws<UpdateServiceException>(() => service.InitiateInstallationProcess());

        UpdateServiceState state = service.CurrentState;
        // Marked downloaded with a download UID whose folder is never created; this failure is
        // reported through the callback instead of an exception.
        DataMgr.Instance.SaveUpdateJob(new UpdateJob(state.JobID, state.JobUID, Guid.NewGuid(), "DOWNLOADED", state.CreatedDate));

        Assert.Equal(InstallationCallbackStatus.Error, Install().Last(e => e.Status != InstallationCallbackStatus.Progress).Status);
        Assert.Equal("FAILED", DataMgr.Instance.GetUpdateJob(state.JobID).JobState);
    }

    [Fact]
    public void CleanupRemovesOnlyFinishedJobs()
    {
        // The first job must already be in a finished state before the second is queued, because
        // QueueUpdate refuses while a job is open.
        string finished = QueueDownloaded(Manifest(Update(AppUid, "APPLICATION", "1.2.0.0", 1, "GENERIC:a.txt")), "FAILED");
        string open = QueueDownloaded(Manifest(Update(AppUid, "APPLICATION", "1.3.0.0", 1, "GENERIC:a.txt")));

        service.Cleanup();

        Assert.False(Directory.Exists(finished));
        Assert.True(Directory.Exists(open));
        using (var ds = new UpdateClientDataSet())
        {
            DataMgr.Instance.UpdateClientDataSet_GetCompleteUpdateJob(ds, null);
            // Both job rows remain. Only the finished job's folder, components and resources were
            // removed.
            Assert.Equal(2, ds.UpdateJob.Count);
            Assert.Equal("1.3.0.0", ds.JobComponent.Single().VersionB);
            Assert.Single(ds.ComponentResource);
        }
    }
}

/// <summary>
/// Resource worker loaded by the installer from a copy of this assembly: logs its component
/// folder into the install folder and reports one status.
/// </summary>
public class TestResourceWorker : IResourceWorker
{
    public event EventHandler<ResourceWorkerStatusEventArgs> WorkerStatusCallback;
    public bool IsInitialized { get; private set; }
    public string Description { get { return "test worker"; } }
    public string ApplicationFolder { get; set; }
    public string ComponentFolder { get; set; }
    public string InstallFolder { get; set; }
    public void Initialize() { IsInitialized = true; }
    /// <summary>
    /// Returns null, naming no files to back up.
    /// </summary>
    public string[] GetBackupFilenames() { return null; }
    public void Run()
    {
        // Writes the ComponentFolder it was given into InstallFolder, where the install test reads
        // it back.
        File.WriteAllText(Path.Combine(InstallFolder, "worker.log"), ComponentFolder);
        WorkerStatusCallback(this, new ResourceWorkerStatusEventArgs("worker ran"));
    }
    public void Dispose() { }
}
