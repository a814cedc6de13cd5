/*
 * Checks how PathHelper builds folders and the database path from the application settings, that a
 * logged error lands in the log file of the logs folder, and that password hashes are salted while
 * an older stored form still verifies.
 */
using System;
using System.IO;
using Galtalio.Desktop.Logging;
using Galtalio.Desktop.Utils;
using Xunit;

public class UtilsTests
{
    // App.config: CDE_BaseAppData is a folder, CDE_AppData "\Galtalio\Desktop\", logs "logs\".
    private static readonly string AppData = "/tmp/GaltalioDesktopUtils.Tests" + "\\Galtalio\\Desktop\\";

    [Fact]
    public void GetPathByKeyJoinsTheSettingsAndCreatesTheFolder()
    {
        string path = PathHelper.GetPathByKey("logs");

        Assert.Equal(AppData + "logs\\", path);
        // The call also creates the folder it returns.
        Assert.True(Directory.Exists(path));
    }

    [Fact]
    public void GetSqlitePathBreaksOutOfTheProgramFolderForARelativeSetting()
    {
        // App.config: "../TrainingSite.sqlite"; each ".." climbs one folder above the program's.
        string programFolder = Path.GetDirectoryName(typeof(PathHelper).Assembly.Location);

        string path = PathHelper.GetSqlitePath();

        // Backslashes become the platform separator first; the lowercase name shows the setting's
        // TrainingSite.sqlite comes back lowercased.
        Assert.Equal(Path.Combine(Directory.GetParent(programFolder).FullName, "trainingsite.sqlite"), path.Replace('\\', Path.DirectorySeparatorChar));
    }

    [Fact]
    public void GetSqlitePathLiesUnderTheCommonAppDataForAPlainSetting()
    {
        // The settings are read once per application domain, so this form runs in one of its own.
        AppDomain domain = AppDomain.CreateDomain("CommonAppData", null, new AppDomainSetup
        {
            ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
            ConfigurationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CommonAppData.config")
        });
        try
        {
            // The other domain reads CommonAppData.config; the path is stored there with SetData
            // and read back here with GetData.
            domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("path", PathHelper.GetSqlitePath()));

            string expected = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Galtalio\\Desktop\\data\\trainingsite.sqlite";
            Assert.Equal(expected, domain.GetData("path"));
        }
        finally
        {
            // Unloading in finally removes the domain even when the assertion fails.
            AppDomain.Unload(domain);
        }
    }

    [Fact]
    public void WriteLogEntryAppendsTheErrorToTheLogInTheLogsFolder()
    {
        // As the viewer starts: the logs folder is handed to the other components by environment variable.
        string logs = PathHelper.GetPathByKey("logs");
        // Set before logging, since the logger finds its folder through this variable.
        SetEnvVariable.SetEnvironmentVariableEx("AlnoTecDesktopLogs", logs);
        string log = Path.Combine(logs.Replace('\\', Path.DirectorySeparatorChar), "GaltalioDesktopLog.xml");
        // Deleting first makes the file hold only this call's entry.
        File.Delete(log);

        CDELogging.CDELOG_WriteLogEntry("Portal.Load", new InvalidOperationException("no module"));

        string text = File.ReadAllText(log);
        Assert.Contains("category=\"Error\"", text);
        Assert.Contains("origin=\"Portal.Load\"", text);
        Assert.Contains("no module", text);
    }

    [Fact]
    public void HashPasswordIsSaltedAndAStoredSha1StillVerifies()
    {
        string hash = Passwords.HashPassword("abc");
        // Two hashes of the same password differ, so each carries its own salt.
        Assert.NotEqual(hash, Passwords.HashPassword("abc"));
        Assert.True(Passwords.VerifyPassword("abc", hash));
        Assert.False(Passwords.VerifyPassword("abd", hash));
        // A fixed stored hash in the older form still verifies for the right password and fails
        // for another.
        Assert.True(Passwords.VerifyPassword("abc", "A98DD75BD4EA27CA8DCDFD604F907E06161E6CFE"));
        Assert.False(Passwords.VerifyPassword("abd", "A98DD75BD4EA27CA8DCDFD604F907E06161E6CFE"));
    }
}
