/*
 * Runs one local web server over the content folder and owns the single scripting object that
 * every WPF browser it creates exposes to page script. The first access to Instance starts the
 * server on the port from the weblisten_port app setting. It also wires the scripting object to
 * ScormFactory's service, creating that singleton too if needed. Destroy stops the server,
 * detaches the service and clears the instance, so a later Instance access builds everything
 * again.
 */
using System;
using System.Windows.Controls;
using Galtalio.Desktop.Utils;

namespace EvroRo
{


    class WebFactory
    {

        #region Get Instance of Class
        private static volatile WebFactory _instance;
        private static object _syncRoot = new object();
        public static WebFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new WebFactory();
                    }
                }
                return _instance;
            }
        }

        public static void Destroy()
        {
            if (_instance != null)
                _instance.destroy();
            _instance = null;
        }
        #endregion

        private Cassini.Server _cassini;
        private ScriptingObjectEX _scriptWrap;

        private string _url;
        private int _port;
        private string _path;


        //--------------------------------
        private WebFactory()
        {
            startCassini();
            _scriptWrap = new ScriptingObjectEX();
            _scriptWrap.SCORMService = ScormFactory.Instance.ScormRteService;
        }

        //--------------------------
        private void startCassini()
        {
            // A missing weblisten_port setting makes the indexer return null and ToString throw,
            // so the first Instance access fails.
            _port = Convert.ToInt32(System.Configuration.ConfigurationSettings.AppSettings["weblisten_port"].ToString());

            _path = PathHelper.GetPathByKey("content");
            // A fresh install gets the pages that ship in the content folder beside the program.
            copyMissingPages(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "content"), _path);
         
            _cassini = new Cassini.Server(_port, "/", _path);
            _cassini.dbContent = new Cassini.DBContent();

            _cassini.Start();
            // The port is read back from the server after Start, so URL uses whatever port the
            // server reports.
            _port = _cassini.Port;
            _url = "http://localhost:" + _port;
        }

        /// <summary>
        /// Copies each file under from into the same relative place under to, creating folders as
        /// needed. A file already present at the target is never overwritten, and a missing source
        /// folder copies nothing.
        /// </summary>
        private static void copyMissingPages(string from, string to)
        {
            if (!System.IO.Directory.Exists(from))
                return;

            foreach (string file in System.IO.Directory.GetFiles(from, "*", System.IO.SearchOption.AllDirectories))
            {
                // Cutting from's length plus one separator leaves the relative path, so
                // content\sub\a.html under from becomes sub\a.html under to.
                string target = System.IO.Path.Combine(to, file.Substring(from.Length + 1));
                if (!System.IO.File.Exists(target))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
                    System.IO.File.Copy(file, target);
                }
            }
        }

        //---------------------------
        public string URL
        {
            get
            {
                return _url;
            }
        }
        public int Port
        {
            get { return _port; }
        }

        public string Path
        {
            get
            {
                return _path;
            }
        }
        public Cassini.Server Cassini
        {
            get
            {
                return _cassini;
            }
        }

        /// <summary>
        /// Stops the current server, closing its DB content connection first, then starts a new one
        /// with the settings reread; the scripting object is kept.
        /// </summary>
        public void CassiniRestart()
        {
            if (_cassini != null)
            {
                _cassini.dbContent.CloseDBConn();
                _cassini.Stop();
                _cassini = null;
            }
            startCassini();
        }
     
        
        public ScriptingObjectEX ScriptingObject
        {
            get
            {
                return (_scriptWrap);
            }
        }
        //-----------
        public WebBrowser NewWpfWebBrowser()
        {
            WebBrowser wb = new WebBrowser();

            // Every browser shares the same scripting object, so its events and its CurriculumID
            // and ActivityID values are common to all of them.
            wb.ObjectForScripting = _scriptWrap;

            return wb;
        }

        //---------------------------
        protected void destroy()
        {
            if (_cassini != null)
            {
                _cassini.dbContent.CloseDBConn();
                _cassini.Stop();
                _cassini = null;
            }
            if (_scriptWrap != null)
            {
                _scriptWrap.SCORMService = null;
                _scriptWrap = null;
            }
        }
    }
}
