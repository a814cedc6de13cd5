using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using EvroRo;
using EvroRo.Data;
using Galtalio.Services.Content.Providable;
using Galtalio.Services.Content.Service.Data;
using Xunit;

/// <summary>
/// The viewer's content manager over the training database and the test content package.
/// </summary>
public class ContentManagerFactoryTests
{
    const string ProductUID = "5F0C2A6E-3B7D-4E21-9A4C-8D1E6B2F7A90";
    const string ModuleUID = "b1a0e6d2-0000-4000-8000-000000000001";
    static readonly byte[] Key = Encoding.ASCII.GetBytes("installation content key");
    readonly DataMgrSqliteCTV mgr = DataMgrSqliteCTV.Instance;

    static ContentManagerFactoryTests()
    {
        string keyFile = Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N") + ".key");
        File.WriteAllBytes(keyFile, Key);
        Environment.SetEnvironmentVariable("CDE_ContentKeyFile", keyFile);
    }

    public ContentManagerFactoryTests()
    {
        mgr.SqlConnectionString = "data source=" + TrainingDatabase.Create();
    }

    [Fact]
    public void DownloadedProductIsInstalledWithItsStatusStoredAndThenUninstalled()
    {
        Insert("insert into Users (LastName, FirstName) values ('Lee', 'Ann')");
        // Portal stores an unpacked package as a product to install.
        mgr.DDM_SetProduct(ProductUID, "Test", "", Package(), "install", "Demo", 0, 0, "");

        ContentManagerFactory factory = ContentManagerFactory.Instance;
        try
        {
            Assert.Equal(1, factory.ProductsAvailable);
            Assert.Equal(ContentStatus.Enabled, factory.ProductsTable.Single().ContentStatus);
            var stored = new DataSetProduct.ProductDataTable();
            mgr.DDM_GetProducts(stored);
            Assert.Equal("1.2.0.0", stored.Single().Version);
            Assert.Equal(ContentLicenseStatus.Ok, stored.Single().ContentLicenseStatus);
            Assert.Equal(1, stored.Single().Reportable);
            Assert.Equal(1L, Scalar("select count(*) from UserCurricula"));

            factory.UnInstallProduct(ProductUID);

            Assert.Equal(0, factory.ProductsAvailable);
            Assert.Equal(0L, Scalar("select count(*) from Product"));
            Assert.Equal(0L, Scalar("select count(*) from UserCurricula"));
            Assert.True(factory.UnInstallingCheck(ProductUID.ToLower()));
        }
        finally
        {
            factory.Dispose();
        }
    }

    // A package folder as the unpacking leaves it: the assembly, its encrypted content.manifest and
    // the module database that the manifest names.
    static string Package()
    {
        string dir = Path.Combine(Path.GetTempPath(), "package-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string dll = Path.Combine(dir, "TestContentPackage.dll");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestContentPackage.dll"), dll);
        Execute(Path.Combine(dir, "content.manifest"), Key,
            "CREATE TABLE Manifest (Identifier text, FileName text, AccessKey text); INSERT INTO Manifest VALUES ('" + ModuleUID + "', 'module.db', 'access')");
        Execute(Path.Combine(dir, "module.db"), MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(ModuleUID + "access")),
            "CREATE TABLE Lesson (Title text)");
        return dll;
    }

    static void Execute(string file, byte[] key, string sql)
    {
        using (var conn = new SQLiteConnection("data source=" + file))
        {
            conn.SetPassword(key);
            conn.Open();
            using (var cmd = new SQLiteCommand(sql, conn))
                cmd.ExecuteNonQuery();
        }
    }

    void Insert(string sql)
    {
        Scalar(sql);
    }

    object Scalar(string sql)
    {
        using (var conn = new SQLiteConnection(mgr.SqlConnectionString))
        using (var cmd = new SQLiteCommand(sql, conn))
        {
            conn.Open();
            return cmd.ExecuteScalar();
        }
    }
}
