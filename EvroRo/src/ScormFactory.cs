/*
 * Holds one lazily created SCORMRTE12Service for the whole process. The service is built from
 * DataMgrSqliteCTV's connection string and initialized before anyone can read it. WebFactory gives
 * this service to the scripting object that page script calls.
 */
using System;
using System.Windows.Controls;
using Galtalio.Desktop.SCORM;
using EvroRo.Data;

namespace EvroRo
{
    public class ScormFactory : IDisposable
    {
        private static volatile ScormFactory _instance;
        private static object _syncRoot = new object();
        public static ScormFactory Instance
        {
            get
            {
                // Double-checked lock: the volatile field lets later reads skip the lock, and the
                // second check stops two racing threads from both constructing.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new ScormFactory();
                    }
                }
                return _instance;
            }
        }

        private SCORMRTE12Service _scormService;
        private ScormFactory()
        {
            _scormService = new SCORMRTE12Service(DataMgrSqliteCTV.Instance.SqlConnectionString);
            _scormService.Initialize();
           
        }

        public void Dispose()
        {
            _scormService.Dispose();
        }

        public SCORMRTE12Service ScormRteService
        {
            get
            {
                return _scormService;
            }
        }
    }
}
