/*
 * Builds application data paths from app settings and connection strings. A base folder is
 * resolved once and cached; it is either a named Environment.SpecialFolder or a literal path.
 * GetPathByKey appends CDE_AppData and an optional per-key subpath, then creates the folder if
 * needed. The SQLite paths come from connection strings and resolve either relative to the
 * executable or under the base data folder.
 */
using System;
using System.IO;
using System.Configuration;
using System.Reflection;


namespace Galtalio.Desktop.Utils
{
    public static class PathHelper
    {
        /// <summary>
        /// Cached base folder. It is null until CommonAppDataPath first runs and is never reset
        /// afterwards.
        /// </summary>
        static private string _AppDataPath;                

        private static string CommonAppDataPath()
        {
            if (_AppDataPath == null)
            {
                string cTempPath = "";
                string BaseAppData = ConfigurationManager.AppSettings["CDE_BaseAppData"].ToString();

                // A value that names an Environment.SpecialFolder member is resolved through the
                // OS. Any other value is used as the path itself.
                if (Enum.IsDefined(typeof(Environment.SpecialFolder), BaseAppData))
                {
                    Environment.SpecialFolder myValue;
                    myValue = (Environment.SpecialFolder)Enum.Parse((typeof(Environment.SpecialFolder)), BaseAppData);
                    cTempPath = Environment.GetFolderPath(myValue);
                }
                else
                {
                    cTempPath = BaseAppData;
                }
                _AppDataPath = cTempPath;
            }

            return _AppDataPath;
        }

        public static string GetPathByKey(string key)
        {
            // Built by plain concatenation, so the configured values must carry their own
            // separators.
            string cPath = CommonAppDataPath() + ConfigurationManager.AppSettings["CDE_AppData"].ToString();

            // An empty key returns just the application data folder. A non-empty key missing from
            // app settings throws on the ToString call.
            if (key != "")
            {
                cPath += ConfigurationManager.AppSettings[key].ToString();
            }

            // Creating the folder here lets callers write into the returned path straight away.
            if (!Directory.Exists(cPath))
            {
                Directory.CreateDirectory(cPath);
            }
            return cPath;
        }


        public static string GetSqlitePath()
        {
            
            string cPath;
            cPath = ConfigurationManager.ConnectionStrings["Galtalio.Desktop.Application.Properties.Settings.SqliteTrainingSite"].ConnectionString.ToLower();
            
            // For ../../data/site.db, the split gives four segments: each '..' moves one folder up
            // from the executable's folder, and only the last segment, site.db, is appended.
            // Middle segments such as data are not used.
            if (cPath.StartsWith("..")) //breakout of restricted privileges folder
            {
                string exepath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string[] corAr = cPath.Split('/');
                string appdata = corAr[corAr.Length - 1];
                foreach (string loc in corAr)
                {
                    if (loc == "..")
                    {
                        exepath = Directory.GetParent(exepath).FullName;
                    }

                }
                cPath = exepath + "\\" + appdata;
            }
            else
            { //use regular common appdata location
                // Unlike GetPathByKey, this branch does not create the folder.
                cPath = CommonAppDataPath() + ConfigurationManager.AppSettings["CDE_AppData"].ToString() + cPath;
            }
            return cPath;
        }

        public static string GetUpdatesSqlitePath()
        {
            string cPath;
            cPath = ConfigurationManager.ConnectionStrings["Galtalio.Update.Application.Properties.Settings.SqliteTrainingSite"].ConnectionString.ToLower();

            // Appended directly to the executable's folder, so the connection string must begin
            // with a separator.
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + cPath; 
            
        }
    }
}
