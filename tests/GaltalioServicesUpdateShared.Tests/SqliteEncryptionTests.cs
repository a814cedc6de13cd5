/*
 * Writes a table into a new database file protected by a key, reopens it with the key and reads
 * the value back, then opens it without the key and expects a failure.
 */
using System.Data.SQLite;
using System.IO;
using Xunit;

public class SqliteEncryptionTests
{
    [Fact]
    public void PasswordProtectedDatabaseOpensOnlyWithItsKey()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        byte[] key = { 1, 2, 3, 4, 5 };
        using (var con = new SQLiteConnection("Data Source=" + file))
        {
            con.SetPassword(key);
            con.Open();
            new SQLiteCommand("create table Manifest(Identifier text); insert into Manifest values('m1')", con).ExecuteNonQuery();
        }
        using (var con = new SQLiteConnection("Data Source=" + file))
        {
            con.SetPassword(key);
            con.Open();
            Assert.Equal("m1", new SQLiteCommand("select Identifier from Manifest", con).ExecuteScalar());
        }
        using (var con = new SQLiteConnection("Data Source=" + file))
        {
            // Open succeeds without the key; the failure comes with the first statement.
            con.Open();
            Assert.ThrowsAny<SQLiteException>(() => new SQLiteCommand("select count(*) from Manifest", con).ExecuteScalar());
        }
        // Each connection is disposed by now, so the file can be deleted.
        File.Delete(file);
    }
}
