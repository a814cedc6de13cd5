/*
 * Runs the content manager on a fresh training database with packages built by TestPackage.
 * Product rows are inserted, loaded into a typed table and passed to Initialize, which writes
 * status, license, version, reportable flag and note back into those rows; a Version of install or
 * uninstall also adds or removes the course in the database GetUserDB opens. After Initialize,
 * ProductContentProvider and ProductContentLicensor answer lookups by product and module UID.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Galtalio.Desktop.Utils;
using Galtalio.Services.Content.Providable;
using Galtalio.Services.Content.Service;
using Galtalio.Services.Content.Service.Data;
using Xunit;

/// <summary>
/// The content service as EvroRo's ContentManagerFactory joins it, on the test content package.
/// </summary>
public class ContentManagerTests
{
    /// <summary>
    /// The licensor reports this UID in upper case.
    /// </summary>
    const string ProductUID = "5f0c2a6e-3b7d-4e21-9a4c-8d1e6b2f7a90";
    const string ModuleUID = TestPackage.ModuleUID;
    static readonly byte[] Key = TestPackage.Key;
    /// <summary>
    /// xUnit makes a new instance per test, so each test has its own database file.
    /// </summary>
    readonly string db = TrainingDatabase.Create();

    [Fact]
    public void LoadEnablesAGoodPackageAndLeavesFailedOnesInTheirErrorState()
    {
        // In insertion order: a package built with the right key, a path that does not exist, and
        // an assembly that is not a package.
        AddProduct(ProductUID, Package(Key), "1.0");
        AddProduct(Guid.NewGuid().ToString(), "/nowhere/missing.dll", "1.0");
        AddProduct(Guid.NewGuid().ToString(), typeof(ContentManager).Assembly.Location, "1.0");
        var products = Products();
        var manager = Manager();

        manager.Initialize(products);
        var rows = products.ToList();

        Assert.Equal(ContentStatus.Enabled, rows[0].ContentStatus);
        Assert.Equal(ContentLicenseStatus.Ok, rows[0].ContentLicenseStatus);
        // Initialize sets Reportable and replaces the inserted version with the package's.
        Assert.Equal(1, rows[0].Reportable);
        Assert.Equal("1.2.0.0", rows[0].Version);
        Assert.Equal(ContentStatus.Error, rows[1].ContentStatus);
        // A missing path ends in Error; a readable file that is no package ends Disabled with a
        // demo license.
        Assert.Equal(ContentStatus.Disabled, rows[2].ContentStatus);
        Assert.Equal(ContentLicenseStatus.Demo, rows[2].ContentLicenseStatus);

        // A manifest encrypted with another key opens, but lists no modules.
        rows[0].Path = Package(Encoding.ASCII.GetBytes("some other key"));
        manager.Initialize(products);

        Assert.Equal(ContentStatus.Disabled, rows[0].ContentStatus);
    }

    [Fact]
    public void InstallWritesTheCourseAndAssignsItToEveryUser()
    {
        // One user, so the course is assigned once.
        Execute(db, null, "INSERT INTO Users (UserName) VALUES (@p0)", "trainee");
        AddProduct(ProductUID, Package(Key), "install");
        var products = Products();

        Manager().Initialize(products);
        var rows = products.ToList();

        Assert.Equal(ContentStatus.Enabled, rows[0].ContentStatus);
        Assert.Equal("1.2.0.0", rows[0].Version);
        foreach (string table in new[] { "Curriculum", "UserCurricula", "Activity", "CurriculumActivities", "Module", "ModuleProperties", "ModuleMedia", "ActivityModules" })
            Assert.Equal(1L, Scalar("SELECT count(*) FROM " + table));
        // The module points at the only product row, whose rowid is 1.
        Assert.Equal(1L, Scalar("SELECT ProductID FROM Module"));
        Assert.Equal(0L, Scalar("SELECT SupervisorID FROM Module"));
        Assert.Equal(4L, Scalar("SELECT Size FROM ModuleMedia"));
    }

    [Fact]
    public void FailedInstallRollsBackEverything()
    {
        Execute(db, null, "INSERT INTO Users (UserName) VALUES (@p0)", "trainee");
        // Dropping ModuleMedia makes the install fail; the empty Curriculum and UserCurricula show
        // nothing it wrote is kept.
        Execute(db, null, "DROP TABLE ModuleMedia");
        AddProduct(ProductUID, Package(Key), "install");
        var products = Products();

        Manager().Initialize(products);
        var rows = products.ToList();

        Assert.Equal(ContentStatus.Disabled, rows[0].ContentStatus);
        Assert.Contains("->Exception", rows[0].Note);
        Assert.Equal(0L, Scalar("SELECT count(*) FROM Curriculum"));
        Assert.Equal(0L, Scalar("SELECT count(*) FROM UserCurricula"));
    }

    [Fact]
    public void UninstallRemovesTheUserAssignments()
    {
        Execute(db, null, "INSERT INTO Users (UserName) VALUES (@p0)", "trainee");
        AddProduct(ProductUID, Package(Key), "install");
        var products = Products();
        var manager = Manager();
        manager.Initialize(products);
        var rows = products.ToList();

        // Rerunning Initialize with Version uninstall removes the assignments, keeps the
        // curriculum, marks the version uninstalled and drops the product from the licensor.
        rows[0].Version = "uninstall";
        manager.Initialize(products);

        Assert.Equal("uninstalled", rows[0].Version);
        Assert.Equal(0L, Scalar("SELECT count(*) FROM UserCurricula"));
        Assert.Equal(1L, Scalar("SELECT count(*) FROM Curriculum"));
        Assert.Throws<ContentServiceException>(() => manager.ProductContentLicensor.LicensingByProduct(ProductUID));
    }

    [Fact]
    public void ModuleDatabaseOpensThroughTheProvider()
    {
        AddProduct(ProductUID, Package(Key), "1.0");
        var manager = Manager();
        manager.Initialize(Products());

        Type type;
        // The provider finds the module by its UID and opens its database; type reports the
        // connection class.
        using (IDbConnection conn = manager.ProductContentProvider.GetModuleDBConnection(ModuleUID, out type))
        using (IDbCommand cmd = conn.CreateCommand())
        {
            cmd.CommandText = "SELECT Data FROM Pages";
            // Pages.Data holds bytes, decoded as UTF-8 to find the text given to Package.
            Assert.Contains("Lesson one", Encoding.UTF8.GetString((byte[])cmd.ExecuteScalar()));
        }
        Assert.Equal(typeof(SQLiteConnection), type);
        // An unknown module UID throws.
        Assert.Throws<ContentServiceException>(() => manager.ProductContentProvider.GetModuleDBConnection("unknown", out type));
    }

    [Fact]
    public void LicensorFindsTheProductByItsUIDAndByItsModules()
    {
        AddProduct(ProductUID, Package(Key), "1.0");
        var manager = Manager();
        manager.Initialize(Products());

        ILicensable product = manager.ProductContentLicensor.LicensingByProduct(ProductUID);
        Assert.Equal(ProductUID.ToUpper(), product.UID);
        Assert.Equal(ContentLicenseStatus.Ok, product.CheckLicense());
        Assert.Same(product, manager.ProductContentLicensor.LicensingByModules(ModuleUID));
        Assert.Throws<ContentServiceException>(() => manager.ProductContentLicensor.LicensingByModules("unknown"));
    }

    ContentManager Manager()
    {
        var manager = new ContentManager();
        // The handler ignores the identifier it is given.
        manager.GetKey += identifier => UnManagedRandom.Get();
        manager.GetUserDB += () =>
        {
            // Each request opens a new connection to the test database and hands it over already
            // open.
            var conn = new SQLiteConnection("data source=" + db);
            conn.Open();
            return conn;
        };
        return manager;
    }

    static string Package(byte[] key)
    {
        return TestPackage.Create(key, "<html><body>Lesson one</body></html>");
    }

    void AddProduct(string uid, string path, string version)
    {
        // Every product starts with Status 0, Reportable 0, a Demo license and a one-space note,
        // for Initialize to update.
        Execute(db, null, "INSERT INTO Product (ProductUID, Name, Path, Version, License, Status, Reportable, Note) VALUES (@p0, @p1, @p2, @p3, @p4, 0, 0, @p5)",
            uid, "Test", path, version, "Demo", " ");
    }

    // The products as EvroRo loads them from the Product table.
    DataSetProduct.ProductDataTable Products()
    {
        var products = new DataSetProduct.ProductDataTable();
        // Ordering by ProductID keeps rows in the order the test inserted them, which the
        // rows[index] checks rely on.
        using (var conn = new SQLiteConnection("data source=" + db))
        using (var cmd = new SQLiteCommand("SELECT ProductID, ProductUID, Name, Description, Path, Version, License, Status, Reportable, Note FROM Product ORDER BY ProductID", conn))
        {
            conn.Open();
            using (var reader = cmd.ExecuteReader())
                products.Load(reader);
        }
        return products;
    }

    object Scalar(string sql)
    {
        using (var conn = new SQLiteConnection("data source=" + db))
        using (var cmd = new SQLiteCommand(sql, conn))
        {
            conn.Open();
            return cmd.ExecuteScalar();
        }
    }

    static void Execute(string file, byte[] key, string sql, params object[] values)
    {
        // A null key is passed for the unencrypted training database.
        TestPackage.Execute(file, key, sql, values);
    }
}
