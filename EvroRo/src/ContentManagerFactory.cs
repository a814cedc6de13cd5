/*
 * Holds one shared ContentManager and the product table it was initialized from, and keeps the
 * database and the content manager in step. The constructor, ReInitialize and UnInstallProduct all
 * follow the same order. First products is filled from DataMgrSqliteCTV, then the table goes to
 * contentManager.Initialize, then each row's status is written back through updateProductStatus.
 * Paths of uninstalled products collect in uninstallProducts. Dispose turns them into a PostRun
 * XML file in the temp folder and starts ctvpostrun.exe from this assembly's folder to remove
 * those directories.
 */
using System;
using System.Data;
using System.Xml.Linq;
using System.Data.SQLite;
using System.Collections.Generic;
using Galtalio.Services.Content.Service;
using Galtalio.Services.Content.Service.Data;
using Galtalio.Desktop.Utils;
using EvroRo.Data;
using EvroRo;

namespace EvroRo
{
  /// <summary>
  /// ContentManagerFactory: manage content and user database connections through Singleton.
  /// </summary>
  internal class ContentManagerFactory : System.IDisposable
  {

    #region Singleton

    static object _syncRoot = new Object();
    private static volatile ContentManagerFactory _instance;

    public static ContentManagerFactory Instance
    {
      get
      {
        // Double-checked locking: the outer check skips the lock once the instance exists, and the
        // inner check stops two threads that both saw null from each building a factory.
        if (_instance == null)
        {
          lock (_syncRoot)
          {
            if (_instance == null)
              _instance = new ContentManagerFactory();
          }
        }
        return _instance;
      }
    }

    #endregion

    #region Members

    ContentManager contentManager;
    DataSetProduct.ProductDataTable products = new DataSetProduct.ProductDataTable();
    string Name = "ContentManagerFactory";
    /// <summary>
    /// Maps an upper-cased product UID to its product path; filled by UnInstallListAdd and read
    /// only by Dispose.
    /// </summary>
    Dictionary<string, string> uninstallProducts = new Dictionary<string, string>();
    
    #endregion

    #region construction/destruction

    /// <summary>
    /// Constructor.
    /// </summary>
    private ContentManagerFactory()
    {
      // Any failure is logged and shown but not rethrown, so Instance still returns a factory
      // whose contentManager may be null and whose products may be only partly filled.
      try
      {
        // get list of available content 
        DataMgrSqliteCTV.Instance.DDM_GetProducts(products);
        // and start the content manager, built on top of the persisting API
        contentManager = new ContentManager();
        // hook up the object, user callbacks to get then DB or key, if needed
        contentManager.GetKey += new ContentManager.GetKeyEvent(contentManager_GetKey);
        // Both callbacks are attached before Initialize, so they are in place if Initialize raises
        // them.
        contentManager.GetUserDB += new ContentManager.GetUserDBEvent(contentManager_GetUserDB);
        contentManager.Initialize(products);
        updateProductStatus();
      }
      catch (Exception error)
      {
        string msg = Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
        Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, error);
        ErrorDetails.Show(msg + "\n" + error);
      }
    }

    /// <summary>
    /// Callback method to get Key for decryption
    /// </summary>
    /// <param name="identifier">used to verify caller</param>
    /// <returns></returns>
    byte[] contentManager_GetKey(string identifier)
    {
      // The identifier argument is not checked; every request returns whatever UnManagedRandom.Get
      // yields.
      return Galtalio.Desktop.Utils.UnManagedRandom.Get();
    }

    /// <summary>
    /// Callback to get user database connection for decryption
    /// </summary>
    /// <returns></returns>
    IDbConnection contentManager_GetUserDB()
    {
      // A new connection is opened on every call and this class keeps no reference to it, so
      // closing it is left to the receiver.
      SQLiteConnection conn = new SQLiteConnection();
      conn.ConnectionString = DataMgrSqliteCTV.Instance.SqlConnectionString;
      conn.Open();
      
      return conn;
    }

    /// <summary>
    /// Runs after each Initialize, so the store gets ProductID, Version, License, Status,
    /// Reportable and Note as they stand in the rows at that moment.
    /// </summary>
    void updateProductStatus()
    {
      foreach (DataSetProduct.ProductRow product in products)
      {
        // scorms have no table entry.  By including the check here, dependent products will
        // display the correct entries.
        if (product.Version != "scorm")
        {
          DataMgrSqliteCTV.Instance.DDM_SetProductStatus(product.ProductID, product.Version,
            product.License, product.Status, product.Reportable, product.Note);
        }
      }
    }
    #endregion

    #region properties
    public ContentManager ContentMgr
    {
      get { return this.contentManager; }
    }

    public DataSetProduct.ProductDataTable ProductsTable
    {
      get { return this.products; }
    }
    /// <summary>
    /// Counts every row, including the scorm rows that updateProductStatus skips.
    /// </summary>
    public int ProductsAvailable
    {
      get { 
        return this.products.Rows.Count;
      }
    } 
    #endregion
    #region Methods
    public void ReInitialize()
    {
      // Starts from an empty table, so Initialize gets only the freshly fetched rows.
      products.Rows.Clear();
      DataMgrSqliteCTV.Instance.DDM_GetProducts(products);
      contentManager.Initialize(products);
      updateProductStatus();
    }
    /// <summary>
    /// called by product uninstaller
    /// </summary>
    /// <param name="uid"></param>
    public void UnInstallProduct(string uid)
    {
      // Doubles single quotes for the DataTable.Select filter, e.g. a'b becomes a''b, so the quote
      // cannot end the string literal. A null uid stays null and the filter becomes ProductUID =
      // ''. If no row matches, indexing [0] throws.
      string filterUid = uid == null ? uid : uid.Replace("'", "''");
      // get the client id
      DataSetProduct.ProductRow row = (DataSetProduct.ProductRow)this.products.Select("ProductUID = '" + filterUid + "'")[0];
      // flag the product to be uninstalled
      row.BeginEdit();
      // The row carries the version "uninstall" into the next Initialize; AcceptChanges commits
      // the edit so the row has no pending change.
      row.Version = "uninstall";
      row.EndEdit();
      row.AcceptChanges();
      // add to post uninstall list
      UnInstallListAdd(row.ProductUID, row.Path);
      // now unisintall the products
      contentManager.Initialize(products);
      // update the store status
      updateProductStatus();
      // Looks the row up again after Initialize and reads its Version. Only "uninstalled" leads to
      // deleting the product and reloading the table. The path stays in uninstallProducts either
      // way, so Dispose still schedules its directory.
      row = (DataSetProduct.ProductRow)this.products.Select("ProductUID = '" + filterUid + "'")[0];
      // check that the row was deleted successfully
      if (row.Version == "uninstalled")
      {
        // remove the product from our data
        DataMgrSqliteCTV.Instance.DDM_DeleteProduct(row.ProductID);
        row = null;
        // and re-load the table
        ReInitialize();
      }
    }
    /// <summary>
    /// check if we are uninstalling a currently installed product by UID
    /// </summary>
    /// <param name="uid"></param>
    /// <returns></returns>
    public bool UnInstallingCheck(string uid)
    {
      // Keys are stored upper-case, so this lookup ignores case; a null uid throws.
      return this.uninstallProducts.ContainsKey(uid.ToUpper());
    }

    public void UnInstallListAdd(string uid, string path)
    {
      // Indexer assignment lets a repeated UID replace the earlier path instead of throwing.
      this.uninstallProducts[uid.ToUpper()] = path;
    }
    #endregion
    #region IDisposable
    public void Dispose()
    {
      // Cleared first, so Instance builds a new factory afterwards even if the cleanup below
      // fails.
      _instance = null;
      products.Clear();
      // With no pending uninstalls, nothing is written and no process is started.
      if (uninstallProducts.Count > 0)
      {
        // launch the post run file cleaner
        try
        {
          // Each stored path adds one Path element of type dir holding its directory. For example,
          // C:\Prod\A\main.htm becomes C:\Prod\A, and a leading file:\ is stripped.
          XElement x = new XElement("PostRun", new XElement("Uninstalls"));
          // build the list of files or directories to remove
          foreach (string s in uninstallProducts.Values)
          {
            // we're removing all all files
            x.Element("Uninstalls").Add(
            new XElement("Path", new XAttribute("type", "dir"), System.IO.Path.GetDirectoryName(s).Replace("file:\\", ""))
            );
          }

          string postRun = System.IO.Path.GetTempPath();
          // The timestamp has one-second resolution; FileMode.Create overwrites a file with the
          // same name.
          string xName = "postrun_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xpr";
          postRun = System.IO.Path.Combine(postRun, xName);
          using (System.IO.Stream s = System.IO.File.Open(postRun, System.IO.FileMode.Create))
          {
            using (System.IO.TextWriter w = new System.IO.StreamWriter(s))
            {
              w.Write(x.ToString());
              w.Close();
            }
          }
          x = null;
          // execute post uninstall as separate process, must provide data by both file and process
          string appName = System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
          string appPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).Replace("file:\\", "");
          // ctvpostrun.exe must sit in this assembly's folder. It is given the application name
          // and only the bare file name, not the temp path. Failures in writing or launching are
          // logged but not shown.
          string program = appPath + @"\ctvpostrun.exe";
          string param = string.Format("/app:{0} /file:{1}", appName, xName);
          System.Diagnostics.Process prc = new System.Diagnostics.Process();
          System.Diagnostics.ProcessStartInfo prcStart = new System.Diagnostics.ProcessStartInfo(program, param);
          prc.StartInfo = prcStart;
          prc.Start();
          // Disposing the Process object releases only this handle; the started program keeps
          // running.
          prc.Dispose();
        }
        catch (Exception err)
        {
          string msg = Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
          Galtalio.Desktop.Utils.CDELogging.CDELOG_WriteLogEntry(msg, err);
        }
      }
    }
    #endregion
  }
}
