using System;
using System.Data.SqlClient;

using Galtalio.Desktop.Logging;

namespace Galtalio.Desktop.SCORM.Data
{
  /// <summary>
  /// Data Manager for the Galtalio LMS RTE
  /// </summary>
  public abstract class AbstractDataMgr
  {
    #region SqlConnectionString

    /// <summary>
    /// Shared by every data manager. It must be set before the first query, because each new
    /// connection is built from this string when it is opened.
    /// </summary>
    private static string sqlConnectionString;

    /// <summary>
    /// Sql Connection String
    /// </summary>
    public static string SqlConnectionString
    {
      get { return sqlConnectionString; }
      set { sqlConnectionString = value; }
    }
    #endregion

    #region Helpers

    /// <summary>
    /// Dispose Sql Connection
    /// </summary>
    /// <param name="conn">Sql Connection</param>
    protected static void DisposeSqlConnection(SqlConnection conn)
    {
      // Accepts null so a finally block can pass a connection that was never assigned.
      if (conn != null)
      {
        if (conn.State == System.Data.ConnectionState.Open)
        {
          conn.Close();
        }

        conn.Dispose();
      }
    }

    #endregion
  }
}
