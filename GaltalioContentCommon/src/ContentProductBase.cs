/*
 * Presents one content package (an assembly plus a folder of SQLite databases) through install,
 * content-provider and licensing interfaces. Initialize must run first: it settles the folder and
 * opens the password-protected content.manifest database through a DataFactory. GetDBConnection,
 * GetModuleUIDs and Modules then query that manifest. Install and Uninstall pass the caller's
 * connection to an Installer or Uninstaller, which work from resources embedded in the same
 * assembly. The licensing members return fixed answers that a derived class can override.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using Galtalio.Services.Content.Providable;

namespace Galtalio.Content.Common
{
    public class ContentProductBase : IContentManagable, IContentProvidable, ILicensable, IDisposable
    {
        /// <summary>
        /// Upper-cased GuidAttribute value of the assembly, or "blank" when the attribute is
        /// absent; UID returns it.
        /// </summary>
        private string _uid = "blank";
        Assembly _assembly;
        private string _path = "";
        /// <summary>
        /// Identifier list filled by GetModuleUIDs on its first call; null until then.
        /// </summary>
        private List<string> _moduleUIDs;
        /// <summary>
        /// Created by Initialize and released by Dispose; the members that query the manifest throw
        /// NullReferenceException if Initialize has not run.
        /// </summary>
        private DataFactory _dataFactory;

        public ContentProductBase(Assembly assembly)
        {
            _assembly = assembly;
            // get the assembly guid
            object[] guidAttr = _assembly.GetCustomAttributes(typeof(GuidAttribute), false);
            if (guidAttr.Length > 0)
            {
                _uid = ((GuidAttribute)guidAttr[0]).Value.ToUpper();
            }
        }

        public void Dispose()
        {
            // The data factory exists only once Initialize has created it.
            if (_dataFactory != null)
                _dataFactory.Dispose();
        }
        
        protected List<string> ModuleUIDs
        {
            get { return _moduleUIDs; }
        }

        #region IContentManagable Members

        // Installs the content into the database; the installer rolls back
        // its transaction and rethrows if anything goes wrong
        public virtual bool Install(IDbConnection db)
        {
            bool isOk = true;
            // Leaving this using block disposes the installer, which commits its transaction.
            // After a failure, Run has already rolled back, so that commit step finds no
            // transaction and does nothing.
            using (Installer installer = new Installer(_assembly))
                isOk = installer.Run(db);
            return isOk;
        }

        /// <summary>
        /// Performs no migration and reports success for every fromversion.
        /// </summary>
        public virtual bool Update(IDbConnection db, string fromversion)
        {
            return true;
        }

        // Removes the content's user assignments; the uninstaller rolls back
        // its transaction and rethrows if anything goes wrong
        public virtual bool Uninstall(IDbConnection db)
        {
            bool isOk = true;
            // As with Install, leaving the using block commits the uninstaller's work.
            using (Uninstaller uninstaller = new Uninstaller(_assembly))
                isOk = uninstaller.Run(db);
            return isOk;
        }

        #endregion

        #region IContentProvidable Members

        // Get Version
        public virtual string Version
        {
            // Four-part assembly version, e.g. 1.2.0.0.
            get { return _assembly.GetName().Version.ToString(4); }
        }

        // Get Path
        public virtual string Path {
            get { return _path; }
            set { _path = value; }
        }

        // Get DBType
        public virtual Type DBType
        {
            get { return typeof(SQLiteConnection); }
        }

        public virtual IDbConnection GetDBConnection(string UID)
        {
            IDbConnection conn = null;

            DataSetContent.ManifestDataTable ldt = new DataSetContent.ManifestDataTable();
            _dataFactory.GetManifest(ldt);
            // Single quotes in UID are doubled so that DataTable.Select reads them as literal
            // text: a UID of ab'c becomes the filter Identifier = 'ab''c'.
            DataRow[] rows = ldt.Select("Identifier = '" + (UID == null ? null : UID.Replace("'", "''")) + "'");
            // Zero or several matching manifest rows leave the result null, as does a missing
            // database file.
            if (rows.Length == 1)
            {
                DataSetContent.ManifestRow dr = (DataSetContent.ManifestRow)rows[0];
                if (File.Exists(_path + "\\" + dr.FileName))
                {
                    var connection = new SQLiteConnection();
                    connection.ConnectionString = "Data Source=" + _path + "\\" + dr.FileName;
                    // The database password is the 16-byte MD5 hash of the row's Identifier
                    // followed by its AccessKey.
                    connection.SetPassword(HashIt(dr.Identifier + dr.AccessKey));
                    try
                    {
                        connection.Open();
                    }
                    catch
                    {
                        // A connection that fails to open is released before the exception is
                        // rethrown, so only an opened connection is returned; the caller owns it
                        // and must dispose it.
                        connection.Dispose();
                        throw;
                    }
                    conn = connection;
                }
            }
            return conn;
        }

        // Get list of all Module UID's that the modules database contains
        public virtual List<string> GetModuleUIDs()
        {
            // The manifest is read once and then served from the cache, so later manifest changes
            // are not seen. The returned list is the cached instance itself, shared with
            // ModuleUIDs.
            if (_moduleUIDs == null)
            {
                _moduleUIDs = new List<string>();

                //check for content.manifest
                DataSetContent.ManifestDataTable ldt = new DataSetContent.ManifestDataTable();
                _dataFactory.GetManifest(ldt);

                foreach (DataSetContent.ManifestRow dr in ldt)
                    _moduleUIDs.Add(dr.Identifier);
            }
            return _moduleUIDs;
        }

        // Get the number of modules that this provider supplies
        public virtual int Modules
        {
            // Row count of the manifest's Manifest table, or 0 if the count query fails.
            get { return _dataFactory.Modules; }
        }

        // Configure the provider for usage
        public virtual bool Initialize(byte[] key)
        {
            // A Path set before this call is kept. Otherwise the folder holding the assembly is
            // used, with the file:\ prefix that GetDirectoryName leaves from the CodeBase URI
            // removed.
            if (_path == "")
            {
                _path = System.IO.Path.GetDirectoryName(_assembly.CodeBase).Replace("file:\\", "");
            }

            // key is the password of content.manifest. A failed open throws from the DataFactory
            // constructor rather than producing a false return.
            _dataFactory = new DataFactory("Data Source=" + _path + "\\content.manifest;", key);
            return _dataFactory.IsConnected;
        }

        #endregion

        #region ILicensable Members

        // Get UID
        public virtual string UID
        {
            get { return _uid; }
        }

        // Check for License
        public virtual ContentLicenseStatus CheckLicense()
        {
            // Reports Ok without any check; virtual so a derived product can supply its own.
            return ContentLicenseStatus.Ok;
        }

        // Prompt for License
        public virtual ContentLicenseStatus PromptLicense()
        {
            return ContentLicenseStatus.Ok;
        }

        // Deactivate
        public virtual void Deactivate(bool delete)
        { }

        // Get SerialNumber
        public virtual string SerialNumber
        {
            get { return "none"; }
        }

        // Get TrialDays
        public virtual int TrialDays
        {
            get { return 0; }
        }

        #endregion

        #region Static Functions

        protected static byte[] HashIt(string str)
        {
            // Encoding.ASCII turns each non-ASCII character into '?' before hashing.
            byte[] encrypted = System.Text.Encoding.ASCII.GetBytes(str);
            MD5 md5 = MD5.Create();
            return md5.ComputeHash(encrypted);
        }

        #endregion

    }
}
