/*
 * Installs a downloaded content package through the shared content manager factory, then
 * uninstalls it, checking the training database after each step. The data manager singleton is
 * pointed at a fresh database before the factory is first used. A user row is inserted before the
 * product so that the install has a user to give its curriculum to. The factory is disposed
 * whether or not the asserts pass.
 */
using System;
using System.Data.SQLite;
using System.Linq;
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
    const string ProductUID = TestPackage.ProductUID;
    readonly DataMgrSqliteCTV mgr = DataMgrSqliteCTV.Instance;

    public ContentManagerFactoryTests()
    {
        // xUnit builds a new instance for each test, so each test starts on a newly created
        // training database.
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
            // Getting the factory is enough to install the product stored with the "install"
            // action: it then counts as available and enabled.
            Assert.Equal(1, factory.ProductsAvailable);
            Assert.Equal(ContentStatus.Enabled, factory.ProductsTable.Single().ContentStatus);
            var stored = new DataSetProduct.ProductDataTable();
            mgr.DDM_GetProducts(stored);
            Assert.Equal("1.2.0.0", stored.Single().Version);
            Assert.Equal(ContentLicenseStatus.Ok, stored.Single().ContentLicenseStatus);
            Assert.Equal(1, stored.Single().Reportable);
            Assert.Equal(1L, Scalar("select count(*) from UserCurricula"));

            // Uninstalling removes both the product row and the curriculum link that the install
            // gave the user.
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

    static string Package()
    {
        return TestPackage.Create(TestPackage.Key, "<html><body>Lesson one</body></html>");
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
