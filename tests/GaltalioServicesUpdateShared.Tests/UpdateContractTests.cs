/*
 * Serializes each update contract with ToXml and reads it back with FromXml, comparing the fields
 * that must survive: manifest address and components, update components with their resources, and
 * dependency lists. The last test shows FromXml refuses XML outside the contracts' namespace.
 */
using System;
using Galtalio.Services.Update.Shared;
using Xunit;

public class UpdateContractTests
{
    [Fact]
    public void InstallationManifestRoundTripsItsComponents()
    {
        var manifest = new InstallationManifest { RemoteAddress = "127.0.0.1" };
        var uid = Guid.NewGuid();
        // A date with seconds checks that the time survives in full, not just the day.
        manifest.Components.Add(new InstallationComponent
        {
            UID = uid, Name = "Viewer", Type = "APPLICATION", Version = "1.2.0.0", SeqNum = 3,
            InstallationDate = new DateTime(2009, 1, 2, 3, 4, 5), LicenseInfo = new LicenseInfo { SerialNumber = "S-1" }, Path = "app"
        });

        var back = InstallationManifest.FromXml(manifest.ToXml());

        Assert.Equal("127.0.0.1", back.RemoteAddress);
        var c = Assert.Single(back.Components);
        Assert.Equal(uid, c.UID);
        Assert.Equal("1.2.0.0", c.Version);
        Assert.Equal(3, c.SeqNum);
        Assert.Equal(new DateTime(2009, 1, 2, 3, 4, 5), c.InstallationDate);
        Assert.Equal("S-1", c.LicenseInfo.SerialNumber);
    }

    [Fact]
    public void UpdateManifestRoundTripsComponentsWithResources()
    {
        var installed = new InstallationComponent { UID = Guid.NewGuid(), Name = "Course", Type = "CONTENT", Version = "1.0", Path = "c" };
        // Built from the installed component: UID and Path carry over and its version becomes
        // VersionBase, while the initializer sets the new Version.
        var update = new UpdateComponent(installed) { Version = "2.0" };
        update.Resources.Add(new UpdateComponentResource
        {
            UID = Guid.NewGuid(), Type = "GENERIC", Name = "setup", BaseUrl = "http://127.0.0.1/u", Filename = "setup.exe",
            LocalFilename = "setup.exe", Filesize = 1234, SeqNum = 1
        });
        var manifest = new UpdateManifest();
        manifest.Components.Add(update);

        var back = (UpdateManifest)UpdateManifest.FromXml(manifest.ToXml());

        var c = Assert.Single(back.Components);
        Assert.Equal(installed.UID, c.UID);
        Assert.Equal("1.0", c.VersionBase);
        Assert.Equal("2.0", c.Version);
        Assert.Equal("c", c.Path);
        var r = Assert.Single(c.Resources);
        Assert.Equal("http://127.0.0.1/u", r.BaseUrl);
        Assert.Equal(1234, r.Filesize);
    }

    [Fact]
    public void ComponentDependenciesRoundTripItsDependencies()
    {
        var uid = Guid.NewGuid();
        // Owner UID and version first, then one needed component with its version.
        var deps = new ComponentDependencies(uid, "2.0");
        var needed = Guid.NewGuid();
        deps.Dependencies.Add(new ComponentDependency(needed, "1.5"));

        var back = ComponentDependencies.FromXml(deps.ToXml());

        Assert.Equal(uid, back.UID);
        Assert.Equal("2.0", back.Version);
        var d = Assert.Single(back.Dependencies);
        Assert.Equal(needed, d.UID);
        Assert.Equal("1.5", d.Version);
    }

    [Fact]
    public void XmlInAnotherNamespaceIsRefused()
    {
        // The root has no namespace, so it is refused; ThrowsAny also accepts types derived from
        // InvalidOperationException.
        Assert.ThrowsAny<InvalidOperationException>(() => UpdateManifest.FromXml("<UpdateManifest><Components/></UpdateManifest>"));
    }
}
