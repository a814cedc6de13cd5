using System;
using System.Data.SQLite;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// A folder of the test content package as the unpacking leaves it: the assembly, its
/// content.manifest encrypted with the installation's content key, and the module database that
/// the manifest names, which carries the module's pages in the web server's Pages table.
/// </summary>
public static class TestPackage
{
    public const string ProductUID = "5F0C2A6E-3B7D-4E21-9A4C-8D1E6B2F7A90";
    public const string ModuleUID = "b1a0e6d2-0000-4000-8000-000000000001";
    public static readonly byte[] Key = Encoding.ASCII.GetBytes("installation content key");

    static TestPackage()
    {
        string keyFile = Path.Combine(Path.GetTempPath(), "content-" + Guid.NewGuid().ToString("N") + ".key");
        File.WriteAllBytes(keyFile, Key);
        Environment.SetEnvironmentVariable("CDE_ContentKeyFile", keyFile);
    }

    /// <summary>
    /// Returns the assembly's path; the module's page, at its URL test/index.htm, holds the html.
    /// </summary>
    public static string Create(byte[] key, string html)
    {
        string dir = Path.Combine(Path.GetTempPath(), "package-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string dll = Path.Combine(dir, "TestContentPackage.dll");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestContentPackage.dll"), dll);
        Execute(Path.Combine(dir, "content.manifest"), key,
            "CREATE TABLE Manifest (Identifier text, FileName text, AccessKey text); INSERT INTO Manifest VALUES (@p0, @p1, @p2)",
            ModuleUID, "module.db", "access");
        Execute(Path.Combine(dir, "module.db"), MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(ModuleUID + "access")),
            "CREATE TABLE Pages (Path TEXT PRIMARY KEY, Data BLOB); INSERT INTO Pages VALUES (@p0, @p1)",
            "test/index.htm", Encoding.UTF8.GetBytes(html));
        return dll;
    }

    public static void Execute(string file, byte[] key, string sql, params object[] values)
    {
        using (var conn = new SQLiteConnection("data source=" + file))
        {
            if (key != null)
                conn.SetPassword(key);
            conn.Open();
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
