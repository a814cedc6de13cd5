/*
 * Adds one site to a fresh training database, renames it through the fetched typed row, saves that
 * row and fetches again, expecting that same single site with the new name and its company kept.
 */
using Galtalio.Desktop.Data;
using Xunit;

public class SiteTests
{
    readonly DesktopDataMgrSqlite mgr = new DesktopDataMgrSqlite { SqlConnectionString = "data source=" + TrainingDatabase.Create() };

    [Fact]
    public void SavedSiteReplacesTheAddedOneAsTheLiveSite()
    {
        mgr.DDM_AddSite("Acme", "North pit", "M-1", "1 Road", "", "Elko", "NV", "89801", "555", "556", "", 1, 0);
        dsSite.SiteViewDataTable site = new dsSite.SiteViewDataTable();
        mgr.DDM_FetchSite(site);
        Assert.Equal("North pit", site[0].SiteName);

        site[0].SiteName = "South pit";
        mgr.DDM_SaveSite(site[0]);
        // A new table means the second fetch holds only what the database now has.
        site = new dsSite.SiteViewDataTable();
        mgr.DDM_FetchSite(site);

        Assert.Equal(1, site.Rows.Count);
        Assert.Equal("South pit", site[0].SiteName);
        Assert.Equal("Acme", site[0].CompanyName);
    }
}
