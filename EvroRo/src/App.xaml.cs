using System;
using System.Collections;
using System.Data.SQLite;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using Galtalio.Desktop.Utils;
using Galtalio.Desktop.Logging;
using Galtalio.Services.Content.Service;
using Galtalio.Services.Content.Service.Data;
using Galtalio.Services.Content.Providable;
using EvroRo.Data;

namespace EvroRo
{
  /*************************************************
   * App Class
   * 
   * This class is the application class (main hook) for the training viewer.
   * 
   * The App() constructor is called first.
   * 
   * The InitializeComponent() method is defined in App.g.cs which has the Main()
   * method. 
   * 
   * The Application_Startup() method is defined in App.xaml and bound to the 
   * App.Startup event handler.
   * 
   * When invoked, the App will shutdown the SplashScreen.
   */
    
    public partial class App : Application
  {
    /// <summary>
    /// This is held for the life of the process and closed in Application_Exit so that a later
    /// launch can start.
    /// </summary>
    private Mutex running = null;

    public App()
    {
    }

    public static Hashtable CommandLineArgs = new Hashtable();

    void Application_Startup(object sender, StartupEventArgs e)
    {
      try
      {
        // catch for any dispatcher unhandled errors
        this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Application_DispatcherUnhandledException);

        //Ensure single app instance
        bool createdNew = false;

        // The mutex is created already owned. createdNew is false when another process holds this
        // name.
        running = new Mutex(true, "ctv_mutex_C29D3684-6220-4694-8F0A-360EDC9C7EFE", out createdNew);
        if ( !createdNew )
        {
          running.Close();

          MessageBox.Show("Another instance of the viewer is currently running.",
                        "Already Running", MessageBoxButton.OK, MessageBoxImage.Information);
          // close the application
          this.Shutdown();
          this.StartupUri = null;
          return;
        }

        // Log file name
        CDELogging.CDELOG_LogFileName = "ViewerLog.xml";

        // EVS gathered in CDELogging to coordinate other components in the log file
        string evsLogPath = PathHelper.GetPathByKey("logs");
        string lhsEnvironmentVariableName = "AlnoTecDesktopLogs";
        string rhsEnvironmentVariable = evsLogPath;
        SetEnvVariable.SetEnvironmentVariableEx(lhsEnvironmentVariableName, rhsEnvironmentVariable);

        if ( e.Args.Length == 0 )
        {
          return;
        }
        else
        {
          //regex for argument name/value pair checking
          string argRegex = @"(?<argname>/\w+):(?<argvalue>\w+)";

          foreach ( string arg in e.Args )
          {
            // The match is not anchored. For example, "/deactivate:true" gives the key
            // "/deactivate" and the value "true". Keys keep their leading slash, which is why
            // ContainsKey checks "/deactivate".
            Match argMatch = Regex.Match(arg, argRegex);

            if ( !argMatch.Success )
            {
              // This is caught by the outer catch and only logged, so the "/deactivate" check is
              // skipped for the whole run.
              throw new ArgumentException("The command line arguments are improperly formed. Use /argname:argvalue.");
            }
            else
            {
              // When a name repeats, the later value overwrites the earlier one.
              CommandLineArgs[argMatch.Groups["argname"].Value] = argMatch.Groups["argvalue"].Value;
            }
          }
        }

        //if we've got the deactivate arg, run the deactivate routine
        if ( CommandLineArgs.ContainsKey("/deactivate") )
        {
          DeactivateProducts();
        }
      }
      catch (Exception ex)
      {
        CDELogging.CDELOG_WriteLogEntry("Application_Startup Exception: ", ex);
      }
    }

    /**
     * This method is our last-chance exception handler for this application.
     */
    void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      // e.Handled is left false, so WPF's default handling still follows the log entry and the
      // dialog.
      CDELogging.CDELOG_WriteLogEntry("Unhandled Dispatcher Exception", e.Exception);
      ErrorDetails.Show("Unhandled Dispatcher Exception\n" + e.Exception.ToString());
    }

    //
    // Deactivate all content products
    //
    void DeactivateProducts()
    {
      try
      {
        // Common location for SQLite repository
        var pathToSqliteFile = PathHelper.GetSqlitePath();
        DataMgrSqliteCTV.Instance.SqlConnectionString = "data source=" + pathToSqliteFile;

        int products = ContentManagerFactory.Instance.ProductsAvailable;

        //we're going to deactivate 
        if (products > 0)
        {
          DataSetProduct.ProductDataTable pTable = ContentManagerFactory.Instance.ProductsTable;
          ContentManager contentMgr = ContentManagerFactory.Instance.ContentMgr;

          foreach (DataSetProduct.ProductRow element in pTable)
          {
            // Each product has its own catch, so a failure on one does not stop the others.
            try
            {
              // This relies on the numeric order of the ContentLicenseStatus and ContentStatus values: it
              // selects products with an activated or higher license and a content status at or
              // below Initialized (usable).
              if ((int)element.ContentLicenseStatus >= (int)ContentLicenseStatus.Activated &&
                  (int)element.ContentStatus <= (int)ContentStatus.Initialized)
              {
                // interface to iterate over list of licensors
                ILicensable productLicensor = contentMgr.ProductContentLicensor.LicensingByProduct(element.ProductUID);

                // cache variables for use after the content service database file is deleted
                string productPath = element.Path;
                string productUid = element.ProductUID;

                //this little dance means that someone will have to re-up their
                //license with a CD-Key in order to reactive their product
                if ( productLicensor != null )
                {
                  productLicensor.Deactivate(true);

                  // add to list of products to uninstall on next login
                  ContentManagerFactory.Instance.UnInstallListAdd(productUid, productPath);

                  // clean up the folder
                  try
                  {
                    // Failures to delete the folder are ignored; the product is already
                    // deactivated and queued for uninstall.
                    System.IO.Directory.Delete(Path.GetDirectoryName(productPath).Replace("file:\\", ""), true);
                  }
                  catch
                  {
                  }

                  
                }
              }
            }
            catch
            {
            }
          }
        }

        ContentManagerFactory.Instance.Dispose();
      }
      catch
      {
      }
      finally
      {
        // Running with "/deactivate" always ends the application, whether or not deactivation
        // succeeded.
        Shutdown();
      }
    }

    private void Application_Exit(object sender, ExitEventArgs e)
    {
      if (running != null)
        running.Close();
    }
  }
}
