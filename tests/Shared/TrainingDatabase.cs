using System;
using System.Data.SQLite;
using System.IO;

/// <summary>
/// Makes a new training database file from trainingsite.sql, the schema copied beside the test
/// assembly.
/// </summary>
public static class TrainingDatabase
{
    public static string Create()
    {
        string path = Path.Combine(Path.GetTempPath(), "trainingsite-" + Guid.NewGuid().ToString("N") + ".sqlite");
        using (SQLiteConnection cn = new SQLiteConnection("data source=" + path))
        {
            cn.Open();
            using (SQLiteCommand cmd = new SQLiteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "trainingsite.sql")), cn))
            {
                cmd.ExecuteNonQuery();
            }
        }
        return path;
    }
}
