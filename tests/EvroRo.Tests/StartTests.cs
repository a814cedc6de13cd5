/*
 * Checks what a first start of the viewer relies on: the updater files sit in the viewer's build
 * output, and databases built from the shipped .sql schemas come out in the expected state. Each
 * database test makes its file under a fresh temp folder from NewPath and builds it with
 * DataMgrSqliteCTV.CreateDatabase. It then reads the file back through the shared
 * DataMgrSqliteCTV.Instance, a TransferManager or the raw Count helper. The transfer test uses two
 * TransferManager instances, so the read goes through a new Initialize on the same file.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using EvroRo.Data;
using EvroRo.PackageTransfer;
using Galtalio.Desktop.Data;
using Xunit;

/// <summary>
/// A fresh install: the viewer makes its databases from the schemas shipped beside it, as the login
/// window and the portal do at start.
/// </summary>
public class StartTests
{
    /// <summary>
    /// Folder the test assembly runs from; the schema files and the relative path to the viewer's
    /// output are resolved from it.
    /// </summary>
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

    static string NewPath(string name)
    {
        // A new GUID folder on each call keeps tests from sharing a database file; the folder
        // itself is not created here.
        return Path.Combine(Path.GetTempPath(), "evroro-start-" + Guid.NewGuid().ToString("N"), "data", name);
    }

    static long Count(string path, string sql)
    {
        using (SQLiteConnection cn = new SQLiteConnection("data source=" + path))
        using (SQLiteCommand cmd = new SQLiteCommand(sql, cn))
        {
            cn.Open();
            // ExecuteScalar returns the first column of the first row, and Convert.ToInt64 turns
            // the count into a long.
            return Convert.ToInt64(cmd.ExecuteScalar());
        }
    }

    [Fact]
    public void UpdaterStandsWhereTheViewerStartsIt()
    {
        // CheckForUpdates starts Updates\CTVUpdateInstaller.exe beside EvroRo.exe.
        string viewerBin = Path.Combine(Bin, "..", "..", "..", "..", "EvroRo", "bin", "Debug");
        // Four levels up from the test bin leads to the solution folder, then down into the
        // viewer's Debug output.
        Assert.True(File.Exists(Path.Combine(viewerBin, "EvroRo.exe")));
        Assert.True(File.Exists(Path.Combine(viewerBin, "Updates", "CTVUpdateInstaller.exe")));
        Assert.True(File.Exists(Path.Combine(viewerBin, "Updates", "EvroRoPackageTransfer.dll")));
    }

    [Fact]
    public void FreshInstallMakesTheTrainingDatabaseWithNoUsersAndKeepsItLater()
    {
        string path = NewPath("trainingsite.sqlite");
        DataMgrSqliteCTV.CreateDatabase(path, Path.Combine(Bin, "trainingsite.sql"));
        DataMgrSqliteCTV.Instance.SqlConnectionString = "data source=" + path;

        // no users: the login window opens the first-run wizard
        dsUsers users = new dsUsers();
        DataMgrSqliteCTV.Instance.DDM_FetchUsers(users);
        Assert.Empty(users.vwUsers);
        // The schema seeds exactly one Administrator role, though it adds no users.
        Assert.Equal(1, Count(path, "select count(*) from Role where Name = 'Administrator'"));

        using (SQLiteConnection cn = new SQLiteConnection("data source=" + path))
        using (SQLiteCommand cmd = new SQLiteCommand("insert into Role (RoleUID, Name, Description) values ('r2', 'Trainer', 'Trainer')", cn))
        {
            cn.Open();
            cmd.ExecuteNonQuery();
        }
        // Run on an existing file, this must keep the inserted Trainer row, so two roles are
        // expected afterwards, not one.
        DataMgrSqliteCTV.CreateDatabase(path, Path.Combine(Bin, "trainingsite.sql"));
        Assert.Equal(2, Count(path, "select count(*) from Role"));
    }

    [Fact]
    public void CatalogDownloadQueuedInANewTransferDatabaseIsListedAsAContentPackage()
    {
        string path = NewPath("PackageTransferManager.s3db");
        DataMgrSqliteCTV.CreateDatabase(path, Path.Combine(Bin, "PackageTransferManager.sql"));

        // as Portal queues a product that the catalog page asks for
        using (TransferManager mgr = new TransferManager())
        {
            mgr.Initialize("Data Source=" + path);
            ITransferJob job = mgr.CreateJob(EPackageType.PACKAGE_CONTENT, "Ladders", "http://127.0.0.1/pkgs", "ladders.zip", "ladders.zip");
            job.ProductUID = Guid.NewGuid();
            mgr.QueueJob(job);
            // Commit makes the queued job visible to the second manager, which opens the file
            // anew.
            mgr.Commit();
        }

        // as the Installed tab lists the jobs on a later start
        using (TransferManager mgr = new TransferManager())
        {
            mgr.Initialize("Data Source=" + path);
            // Single throws unless exactly one listed job has this type, so a duplicate or missing
            // row fails the test.
            ITransferJob listed = mgr.GetJobs(true).Single(j => j.PackageType == EPackageType.DataPackage);
            Assert.Equal("Ladders", listed.Name);
            Assert.Equal(EJobState.DownloadQueued, listed.State);
        }
    }
}
