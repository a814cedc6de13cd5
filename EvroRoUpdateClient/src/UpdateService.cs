/*
 * Installs queued update jobs on a background worker, reports their progress, and answers update
 * checks against the locally installed component manifest. A job's components and resources come
 * from DataMgr as typed dataset rows. Each row's state string is set and saved before and after
 * every file step, so a failure can be rolled back from those states and the backups they record.
 * The current state must be loaded before InitiateInstallationProcess starts the worker. All
 * outcomes reach subscribers only through InstallationStatusCallback, which is raised from the
 * worker's progress and completion events.
 */
using System;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.ComponentModel;

using Galtalio.Services.Update.Shared;
using EvroRo.Update.Client.Data;
 

namespace EvroRo.Update.Client
{
    public sealed class UpdateService : IUpdateService
    {
        /// <summary>
        /// Private backing delegate for InstallationStatusCallback; it stays null until someone
        /// subscribes, and both worker event handlers check for that before raising it.
        /// </summary>
        private event EventHandler<InstallationStatusEventArgs> installationStatusCallback = null;
        private UpdateManager updateMgr;
        private string manifestRoot;
        private string downloadRoot;
        private IInstallationManifest installManifest;
        /// <summary>
        /// Current job snapshot from DataMgr; DoWork reads its JobID, so it must be loaded before
        /// the worker starts.
        /// </summary>
        private UpdateServiceState state;
        private BackgroundWorker bgwInstall;
        /// <summary>
        /// Lazily filled cache for getCommonAppDataPath.
        /// </summary>
        private string commonAppDataPath;

        public UpdateService()
        {
            // Progress reporting must be enabled because every install and rollback step calls
            // ReportProgress, which throws otherwise; the three handlers connect DoWork to the
            // status event.
            bgwInstall = new BackgroundWorker();
            bgwInstall.WorkerReportsProgress = true;
            bgwInstall.WorkerSupportsCancellation = true;
            bgwInstall.DoWork += new DoWorkEventHandler(bgwInstall_DoWork);
            bgwInstall.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwInstall_RunWorkerCompleted);
            bgwInstall.ProgressChanged += new ProgressChangedEventHandler(bgwInstall_ProgressChanged);
        }

        public event EventHandler<InstallationStatusEventArgs> InstallationStatusCallback
        {
            add { installationStatusCallback += value; }
            remove { installationStatusCallback -= value; }
        }

        /// <summary>
        /// Every ReportProgress call in this class passes an InstallationStatusEventArgs as user
        /// state, so the cast holds; the worker's percentage, including the -1 passed with
        /// free-text messages, is copied into Progress before subscribers see it.
        /// </summary>
        private void bgwInstall_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (installationStatusCallback != null)
            {
                InstallationStatusEventArgs args = (InstallationStatusEventArgs)e.UserState;
                args.Progress = e.ProgressPercentage;
                installationStatusCallback(this, args);
            }
        }

        /// <summary>
        /// DoWork sets e.Result on each path it completes, to Completed, Shutdown or Error, and
        /// this forwards that final status unchanged.
        /// </summary>
        private void bgwInstall_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (installationStatusCallback != null)
            {
                installationStatusCallback(this, (InstallationStatusEventArgs)e.Result);
            }
        }

        /// <summary>
        /// Resolves the CommonApplicationData folder once and caches it; installJobComponent uses
        /// it to expand a %CommonApplicationData% token in manifest paths.
        /// </summary>
        private string getCommonAppDataPath()
        {
            if (commonAppDataPath == null)
            {
                Environment.SpecialFolder cad = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), "CommonApplicationData");
                commonAppDataPath = Environment.GetFolderPath(cad);
            }

            return commonAppDataPath;
        }

        /// <summary>
        /// Undoes one component of a failed job and returns the advanced progress counter. Only a
        /// component left in INSTALLING is touched: for APPLICATION and CONTENT types, each
        /// resource in INSTALLED or INSTALLING state gets every recorded ResourceBackupRow copied
        /// from its backup folder back into its install folder, then the resource and component are
        /// saved as FAILED. Any other component only advances progress by one plus its resource
        /// count, matching installJobComponent so the bar stays in step.
        /// </summary>
        private int rollbackJobComponent(UpdateClientDataSet ds, UpdateClientDataSet.JobComponentRow drComponent, int progress, int progressMax)
        {
            string componentFolder = Path.GetFullPath(string.Format(@"{0}\{1}", DownloadRoot, drComponent.UpdateJobRow.JobDownloadUID));
            bool continueInstall = true;

            progress++;
            bgwInstall.ReportProgress(progress * 100 / progressMax, 
                new InstallationStatusEventArgs(InstallationCallbackStatus.Progress, 
                    string.Format("Component [{0}]: {1} ({2})",
                    drComponent.ComponentType, drComponent.Name, drComponent.ComponentState)));

            UpdateClientDataSet.ComponentResourceRow[] drResources = drComponent.GetComponentResourceRows();
                
            // The comparison is on upper-cased text, so stored states match regardless of case.
            string componentState = drComponent.ComponentState.ToUpper();
            if (componentState == "INSTALLING")
            {
                continueInstall = false;
                switch (drComponent.ComponentType.ToUpper())
                {
                    case "APPLICATION":
                    case "CONTENT":
                        foreach (UpdateClientDataSet.ComponentResourceRow drResource in drResources)
                        {
                            progress++;
                            bgwInstall.ReportProgress(progress * 100 / progressMax,
                                new InstallationStatusEventArgs(InstallationCallbackStatus.Progress,
                                    string.Format("Resource [{0}]: {1} ({2})",
                                    drResource.ResourceType, drResource.LocalFilename, drResource.ResourceState)));

                            string resourceState = drResource.ResourceState.ToUpper();
                            if (resourceState == "INSTALLED" || resourceState == "INSTALLING")
                            {
                                // Backups whose file no longer exists are skipped, so a partial
                                // backup set restores what it can.
                                foreach (UpdateClientDataSet.ResourceBackupRow drBackup in drResource.GetResourceBackupRows())
                                {
                                    string srcFile = string.Format(@"{0}\{1}", drBackup.BackupFolder, drBackup.Filename);
                                    string dstFile = string.Format(@"{0}\{1}", drBackup.InstallFolder, drBackup.Filename);

                                    if (File.Exists(srcFile))
                                    {
                                        File.Copy(srcFile, dstFile, true);
                                    }
                                }
                                // Saved after each resource so the stored rows reflect every
                                // restored resource as soon as it is done.
                                drResource.ResourceState = "FAILED";
                                DataMgr.Instance.UpdateClientDataSet_Update(ds);
                            }
                        }
                        break;
                }
                drComponent.ComponentState = "FAILED";
                DataMgr.Instance.UpdateClientDataSet_Update(ds);
            }

            // Components not in INSTALLING reported no per-resource steps, so their resource count
            // is added in one go; with 2 components of 3 resources each (progressMax 8), a skipped
            // first component moves progress from 0 to 1 then 4, which is 50%.
            if (continueInstall)
            {
                progress += drResources.Length;
            }
            
            return progress;
        }

        /// <summary>
        /// Tells DoWork whether to go on with the next component or stop because an updater process
        /// was launched.
        /// </summary>
        private enum InstallComponentReturnStatus
        {
            Continue,
            Shutdown
        }

        /// <summary>
        /// Installs one component of the job and advances progress through the ref counter. A
        /// component already INSTALLED, or whose installed manifest entry already has VersionB, is
        /// only counted. Otherwise the target folder is resolved, the component is saved as
        /// INSTALLING, and its resources are applied by type. Any exception propagates to DoWork,
        /// which then rolls back using the INSTALLING states and backup rows saved here.
        /// </summary>
        private InstallComponentReturnStatus installJobComponent(UpdateClientDataSet ds, UpdateClientDataSet.JobComponentRow drComponent,
            ref int progress, int progressMax)
        {
            string parentFolder = Path.GetFullPath(string.Format(@"{0}\{1}", DownloadRoot, drComponent.UpdateJobRow.JobDownloadUID));
            string path;
            bool continueInstall = true;

            progress = progress + 1;
            bgwInstall.ReportProgress(progress * 100 / progressMax, 
                new InstallationStatusEventArgs(InstallationCallbackStatus.Progress, string.Format("Component [{0}]: {1} ({2})",
                drComponent.ComponentType, drComponent.Name, drComponent.ComponentState)));

            UpdateClientDataSet.ComponentResourceRow[] drResources = drComponent.GetComponentResourceRows();

            // Unlike rollback, this compares the state text exactly.
            if (drComponent.ComponentState != "INSTALLED")
            {
                continueInstall = false;

                // Looked up by UID with any version; null when the component is not in
                // Manifest.xml, in which case files go to ManifestRoot.
                InstallationComponent instComponent = getInstallationComponent(new Guid(drComponent.ComponentUID), null);

                // The manifest already reports the target version, so the component is only marked
                // INSTALLED and counted.
                if ((instComponent != null) && (instComponent.Version == drComponent.VersionB))
                {
                    drComponent.ComponentState = "INSTALLED";
                    DataMgr.Instance.UpdateClientDataSet_Update(ds);
                    continueInstall = true;
                }

                if (!continueInstall)
                {
                    // Target folder is ManifestRoot by default. A manifest Path starting with a
                    // backslash is appended to it (root C:\App plus \Plugins gives
                    // C:\App\Plugins). Any other Path is used as given after replacing
                    // %CommonApplicationData% with the common application data folder.
                    path = Path.GetFullPath(this.ManifestRoot);
                    if ((instComponent != null) && (instComponent.Path != null) && (instComponent.Path != ""))
                    {

                        if (instComponent.Path.StartsWith(@"\"))
                        {
                            path += instComponent.Path;
                        }
                        else
                        {
                            string ca = getCommonAppDataPath();
                            path = instComponent.Path.Replace("%CommonApplicationData%", ca);
                        }
                    }

                    // Downloaded resource files live in DownloadRoot\JobDownloadUID\ComponentUID,
                    // and replaced files are copied into a Backups subfolder there.
                    string componentFolder = string.Format(@"{0}\{1}", parentFolder, drComponent.ComponentUID);
                    string backupFolder = string.Format(@"{0}\Backups", componentFolder);

                    if (!Directory.Exists(componentFolder))
                    {
                        throw new UpdateServiceException(string.Format("JobComponent folder not found at '{0}'", componentFolder));
                    }

                    if (!Directory.Exists(backupFolder))
                    {
                        Directory.CreateDirectory(backupFolder);
                    }

                    // Saved before any file is touched, since rollbackJobComponent only acts on
                    // components in this state.
                    drComponent.ComponentState = "INSTALLING";
                    DataMgr.Instance.UpdateClientDataSet_Update(ds);

                    switch (drComponent.ComponentType.ToUpper())
                    {
                        case "APPLICATION":
                        case "CONTENT":
                            foreach (UpdateClientDataSet.ComponentResourceRow drResource in drResources)
                            {
                                progress = progress + 1;
                                bgwInstall.ReportProgress(progress * 100 / progressMax, 
                                    new InstallationStatusEventArgs(InstallationCallbackStatus.Progress, 
                                        string.Format("Resource [{0}]: {1} ({2})",
                                        drResource.ResourceType, drResource.LocalFilename, drResource.ResourceState)));

                                // Resources already INSTALLED are skipped, so a resumed job does
                                // not apply them twice.
                                if (drResource.ResourceState != "INSTALLED")
                                {
                                    string fileName = (string)drResource["LocalFilename"];
                                    string sFile = string.Format(@"{0}\{1}", componentFolder, fileName);
                                    string dFile = string.Format(@"{0}\{1}", path, fileName);
                                    string bFile = string.Format(@"{0}\{1}", backupFolder, fileName);

                                    if (!File.Exists(sFile))
                                    {
                                        throw new UpdateServiceException(string.Format("ComponentResource not found at '{0}'", sFile));
                                    }

                                    // Saved before copying so rollback restores this resource's
                                    // backups even if the copy fails partway.
                                    drResource.ResourceState = "INSTALLING";
                                    DataMgr.Instance.UpdateClientDataSet_Update(ds);

                                    switch (drResource.ResourceType.ToUpper())
                                    {
                                        // An existing destination file is copied into the backup
                                        // folder, and a ResourceBackupRow records its name with
                                        // the install and backup folders, which is what
                                        // rollbackJobComponent copies back; then the new file
                                        // overwrites the destination.
                                        case "GENERIC":
                                            if (File.Exists(dFile))
                                            {
                                                File.Copy(dFile, bFile, true);
                                                ds.ResourceBackup.AddResourceBackupRow(Guid.NewGuid().ToString(), drResource, fileName, path, backupFolder);
                                                DataMgr.Instance.UpdateClientDataSet_Update(ds);
                                            }
                                            File.Copy(sFile, dFile, true);
                                            break;
                                        // The resource is an assembly loaded from the download
                                        // folder. The first exported type implementing an
                                        // interface named IResourceWorker is created with its
                                        // parameterless constructor and run; later matching types
                                        // are ignored.
                                        case "PROCESS_DLL":

                                            Assembly a = Assembly.LoadFile(sFile);
                                            Type[] types = a.GetExportedTypes();

                                            foreach (Type type in types)
                                            {
                                                if (type.GetInterface("IResourceWorker") != null)
                                                {
                                                    using (IResourceWorker resourceWorker = (IResourceWorker)a.CreateInstance(type.FullName))
                                                    {
                                                        // The worker gets the application, download and
                                                        // install folders before Initialize. The names it
                                                        // returns from GetBackupFilenames are resolved
                                                        // against the install folder and backed up like
                                                        // GENERIC files before Run.
                                                        resourceWorker.ApplicationFolder = ManifestRoot;
                                                        resourceWorker.ComponentFolder = componentFolder;
                                                        resourceWorker.InstallFolder = path;
                                                        resourceWorker.Initialize();

                                                        string[] backupFilenames = resourceWorker.GetBackupFilenames();

                                                        if (backupFilenames != null)
                                                        {
                                                            foreach (string backupFilename in backupFilenames)
                                                            {
                                                                dFile = string.Format(@"{0}\{1}", path, backupFilename);
                                                                bFile = string.Format(@"{0}\{1}", backupFolder, backupFilename);

                                                                if (File.Exists(dFile))
                                                                {
                                                                    File.Copy(dFile, bFile, true);
                                                                    ds.ResourceBackup.AddResourceBackupRow(Guid.NewGuid().ToString(), drResource, backupFilename, path, backupFolder);
                                                                    DataMgr.Instance.UpdateClientDataSet_Update(ds);
                                                                }
                                                            }
                                                        }

                                                        // Status text raised during Run is forwarded to
                                                        // subscribers through
                                                        // resourceWorker_WorkerStatusCallback; the worker is
                                                        // disposed when the using block ends.
                                                        resourceWorker.WorkerStatusCallback += new EventHandler<ResourceWorkerStatusEventArgs>(resourceWorker_WorkerStatusCallback);
                                                        resourceWorker.Run();
                                                    }
                                                    break;
                                                }
                                            }

                                            break;
                                    }

                                    // Reached for every resource type, including types with no
                                    // case above and assemblies without a worker type, which are
                                    // marked INSTALLED without file changes.
                                    drResource.ResourceState = "INSTALLED";
                                    DataMgr.Instance.UpdateClientDataSet_Update(ds);
                                }
                            }
                            break;

                        // An updater component is not copied. It is rebuilt from the job rows into
                        // a one-component UpdateManifest, and the first PROCESS_EXE resource
                        // becomes the process to launch.
                        case "UPDATER":
                            string processPath = null;

                            IUpdateManifest im = new UpdateManifest();

                            UpdateComponent ic = new UpdateComponent();
                            ic.UID = new Guid(drComponent.ComponentUID);
                            ic.Name = drComponent.Name;
                            ic.Type = drComponent.ComponentType;
                            ic.Version = drComponent.VersionB;
                            ic.VersionBase = drComponent.VersionA;
                            ic.SeqNum = Convert.ToInt32(drComponent.SeqNum);
                            ic.Path = drComponent.Path;

                            foreach (UpdateClientDataSet.ComponentResourceRow drResource in drResources)
                            {
                                // build up ComponentResource objects
                                UpdateComponentResource icr = new UpdateComponentResource();
                                icr.UID = new Guid(drResource.ResourceUID);
                                icr.Type = drResource.ResourceType;
                                icr.BaseUrl = drResource.BaseUrl;
                                icr.Filename = drResource.Filename;
                                icr.LocalFilename = drResource.LocalFilename;
                                icr.Filesize = drResource.Filesize;
                                icr.SeqNum = Convert.ToInt32(drResource.SeqNum);

                                ic.Resources.Add(icr);

                                // Only the first PROCESS_EXE resource is used, and its path lies
                                // in componentFolder, so the executable starts from the download
                                // folder.
                                if ((processPath == null) && (icr.Type.ToUpper() == "PROCESS_EXE"))
                                {
                                    processPath = string.Format(@"{0}\{1}", componentFolder, icr.LocalFilename);
                                }
                            }

                            // add it to the component list
                            im.Components.Add(ic);

                            // When an executable exists, UpdateManifest.xml is written next to it
                            // and the process is started. Returning Shutdown leaves the component
                            // and job in INSTALLING and skips the state save below.
                            if (processPath != null)
                            {
                                // generate a new UpdateManifest.xml file in the componentFolder
                                // before launching the updater process
                                XmlDocument imDoc = new XmlDocument();
                                imDoc.LoadXml(((UpdateManifest)im).ToXml());
                                imDoc.Save(componentFolder + @"\UpdateManifest.xml");

                                // start the updater process
                                Process.Start(processPath);

                                return InstallComponentReturnStatus.Shutdown;
                            }

                            // Without an executable nothing is run; continueInstall makes the
                            // resources count in one step, because none were counted individually
                            // above.
                            continueInstall = true;

                            break;
                    }

                    // Only the in-memory InstallManifest entry gets the new version and date here.
                    if (instComponent != null)
                    {
                        instComponent.Version = drComponent.VersionB;
                        instComponent.InstallationDate = DateTime.Now;
                    }

                    drComponent.ComponentState = "INSTALLED";
                    DataMgr.Instance.UpdateClientDataSet_Update(ds);
                }
            }

            // True when the component was already installed, matched VersionB, or was an updater
            // without an executable; per-resource steps were not counted in those cases.
            if (continueInstall)
            {
                progress = progress + drResources.Length;
            }

            return InstallComponentReturnStatus.Continue;
        }
        
        /// <summary>
        /// Runs during resourceWorker.Run on the worker thread. ReportProgress is only called while
        /// the background worker is busy, and -1 is passed instead of a percentage.
        /// </summary>
        void resourceWorker_WorkerStatusCallback(object sender, ResourceWorkerStatusEventArgs e)
        {
            if ((bgwInstall != null) && (bgwInstall.IsBusy))
            {
                bgwInstall.ReportProgress(-1, new InstallationStatusEventArgs(InstallationCallbackStatus.Progress, e.StatusText));
            }
        }

        /// <summary>
        /// Runs the whole installation on the worker thread for the job in state.JobID. It marks
        /// the job INSTALLING, backs up Manifest.xml, installs components in SeqNum order, and sets
        /// e.Result to Completed, Shutdown or Error. On error, a job still in INSTALLING is rolled
        /// back component by component and saved as FAILED.
        /// </summary>
        private void bgwInstall_DoWork(object sender, DoWorkEventArgs e)
        {
            UpdateClientDataSet ds = null;
            string downloadFolder = null;
            string backupFolder = null;

            try
            {
                ds = new Data.UpdateClientDataSet();
                DataMgr.Instance.UpdateClientDataSet_GetCompleteUpdateJob(ds, state.JobID);
                Data.UpdateClientDataSet.UpdateJobRow drUpdateJob = ds.UpdateJob.FindByJobID(state.JobID);
                if (drUpdateJob == null)
                {
                    throw new UpdateServiceException(string.Format("UpdateJob not found with JobID {0}", state.JobID));
                }

                downloadFolder = Path.GetFullPath(DownloadRoot + @"\" + drUpdateJob.JobDownloadUID);

                // A missing download folder is saved as FAILED before throwing, so the catch below
                // finds no INSTALLING job and does not roll back.
                if (!Directory.Exists(downloadFolder))
                {
                    drUpdateJob.JobState = "FAILED";
                    DataMgr.Instance.UpdateClientDataSet_Update(ds);
                    throw new UpdateServiceException(string.Format("UpdateJob folder not found at '{0}'", downloadFolder));
                }

                drUpdateJob.JobState = "INSTALLING";
                DataMgr.Instance.UpdateClientDataSet_Update(ds);

                backupFolder = Path.GetFullPath(string.Format(@"{0}\Backups", downloadFolder));

                if (!Directory.Exists(backupFolder))
                {
                    Directory.CreateDirectory(backupFolder);
                }

                // back up the existing Manifest.xml
                File.Copy(ManifestRoot + @"\Manifest.xml", backupFolder + @"\Manifest.xml", true);

                int progress = 0;
                // One step per component and per resource in the loaded job; for example, 2
                // components with 3 resources each give 8, and each step reports step*100/8
                // percent.
                int progressMax = ds.JobComponent.Count + ds.ComponentResource.Count;

                foreach (DataRow drC in ds.JobComponent.Select("JobID=" + drUpdateJob.JobID, "SeqNum ASC"))
                {
                    Data.UpdateClientDataSet.JobComponentRow drComponent = (Data.UpdateClientDataSet.JobComponentRow)drC;
                    InstallComponentReturnStatus status = this.installJobComponent(ds, drComponent, ref progress, progressMax);
                    // An updater process was started; the job stays INSTALLING so a later
                    // InitiateInstallationProcess can resume it.
                    if (status == InstallComponentReturnStatus.Shutdown)
                    {
                        e.Result = new InstallationStatusEventArgs(InstallationCallbackStatus.Shutdown);
                        return;
                    }
                }

                drUpdateJob.JobState = "INSTALLED";
                DataMgr.Instance.UpdateClientDataSet_Update(ds);

                e.Result = new InstallationStatusEventArgs(InstallationCallbackStatus.Completed);
            }
            catch (Exception ex)
            {
                // The error text goes out as a progress message first; the Error result reaches
                // subscribers later through RunWorkerCompleted.
                bgwInstall.ReportProgress(-1, new InstallationStatusEventArgs(InstallationCallbackStatus.Progress, "**** Installation Error ****\r\n\r\n" + ex.Message + "\r\n"));
                e.Result = new InstallationStatusEventArgs(InstallationCallbackStatus.Error, ex.Message);

                // Rollback needs both the dataset and a resolved download folder, so failures
                // before the folder was computed only report the error.
                if ((downloadFolder != null) && (ds != null))
                {
                    Data.UpdateClientDataSet.UpdateJobRow drUpdateJob = ds.UpdateJob.FindByJobID(state.JobID);
                    if (drUpdateJob != null)
                    {
                        if (drUpdateJob.JobState == "INSTALLING")
                        {
                            bgwInstall.ReportProgress(0, new InstallationStatusEventArgs(InstallationCallbackStatus.Progress, "Rolling Back..."));
                            int progress = 0;
                            int progressMax = ds.JobComponent.Count + ds.ComponentResource.Count;
                            // Components are visited in the same SeqNum order as the install, and
                            // the returned counter carries progress from one to the next.
                            foreach (DataRow drC in ds.JobComponent.Select("JobID=" + drUpdateJob.JobID, "SeqNum ASC"))
                            {
                                Data.UpdateClientDataSet.JobComponentRow drComponent = (Data.UpdateClientDataSet.JobComponentRow)drC;
                                progress = this.rollbackJobComponent(ds, drComponent, progress, progressMax);
                            }
                            drUpdateJob.JobState = "FAILED";
                            DataMgr.Instance.UpdateClientDataSet_Update(ds);
                        }
                    }
                }
            }
            finally
            {
                // The dataset is disposed on every path, including the early Shutdown return.
                if (ds != null)
                {
                    ds.Dispose();
                }

                ds = null;
            }
        }

        /// <summary>
        /// Sends the installed manifest, read from Manifest.xml on first use, to UpdateManager and
        /// returns what it reports as available.
        /// </summary>
        public IUpdateManifest CheckForUpdates()
        {
            return UpdateMgr.GetAvailableUpdateInfo(InstallManifest);
        }

        public ComponentDependencies GetComponentDependencies(Guid componentUid, string version)
        {
            return UpdateMgr.GetComponentDependencies(componentUid, version);
        }

        /// <summary>
        /// Created on first use and kept for the life of this service.
        /// </summary>
        private UpdateManager UpdateMgr
        {
            get
            {
                if (updateMgr == null)
                {
                    updateMgr = new UpdateManager();
                }
                return updateMgr;
            }
        }

        /// <summary>
        /// Defaults to the executing assembly's folder; Manifest.xml is read from and backed up
        /// from here, and setting null makes the next read fall back to that default.
        /// </summary>
        public string ManifestRoot
        {
            get
            {
                if (manifestRoot == null)
                {
                    manifestRoot = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }

                return manifestRoot;
            }
            set
            {
                manifestRoot = value;
            }
        }

        /// <summary>
        /// Defaults to a Downloads folder beside the executing assembly; each job's files sit in a
        /// subfolder named by its JobDownloadUID.
        /// </summary>
        public string DownloadRoot
        {
            get
            {
                if (downloadRoot == null)
                {
                    downloadRoot = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Downloads";
                }

                return downloadRoot;
            }
            set
            {
                downloadRoot = value;
            }
        }

        /// <summary>
        /// Loaded from Manifest.xml on first read; later file changes are seen only after
        /// ReloadManifest.
        /// </summary>
        public IInstallationManifest InstallManifest
        {
            get
            {
                if (installManifest == null)
                {
                    ReloadManifest();
                }

                return installManifest;
            }
        }

        public void ReloadManifest()
        {
            installManifest = loadInstallManifest();
        }

        /// <summary>
        /// Builds an InstallationManifest from Manifest/Components/Component elements. Each
        /// component must have UID, Name, Type, Version, InstallationDate and LicenseInfo elements;
        /// SeqNum defaults to 9999 and Path to null when absent. A component whose
        /// LicenseInfo/Status equals None is left out, while one without a Status element is kept.
        /// </summary>
        private IInstallationManifest loadInstallManifest()
        {
            XDocument doc = XDocument.Load(ManifestRoot + @"\Manifest.xml");

            IInstallationManifest im = new InstallationManifest();

            foreach (XElement elIC in doc.Element("Manifest").Element("Components").Elements("Component"))
            {
                XElement elLic = elIC.Element("LicenseInfo").Element("Status");
                if ((elLic == null) || (elLic.Value != "None"))
                {
                    InstallationComponent ic = new InstallationComponent();
                    ic.UID = new Guid(elIC.Element("UID").Value);
                    ic.Name = elIC.Element("Name").Value;
                    ic.Type = elIC.Element("Type").Value;
                    ic.Version = elIC.Element("Version").Value;
                    // Convert.ToDateTime parses with the current culture.
                    ic.InstallationDate = Convert.ToDateTime(elIC.Element("InstallationDate").Value);

                    XElement el1 = elIC.Element("LicenseInfo").Element("SerialNumber");
                    if (el1 != null)
                    {
                        ic.LicenseInfo.SerialNumber = el1.Value;
                    }

                    XElement elSeqNum = elIC.Element("SeqNum");
                    ic.SeqNum = (elSeqNum != null) ? Convert.ToInt32(elSeqNum.Value) : 9999;

                    XElement elPath = elIC.Element("Path");
                    ic.Path = (elPath != null) ? elPath.Value : null;

                    // add it to the component list
                    im.Components.Add(ic);
                }
            }

            return im;
        }
        
        private void loadCurrentState()
        {
            state = DataMgr.Instance.GetCurrentState();
        }

        
        /// <summary>
        /// Loaded on first read; ReloadState, GetErrorInfo and InitiateInstallationProcess refresh
        /// it.
        /// </summary>
        public UpdateServiceState CurrentState
        {
            get
            {
                if (state == null)
                {
                    loadCurrentState();
                }

                return state;
            }
        }
        
        /// <summary>
        /// Passes when both the current state and the expected value are null, or when the job
        /// state matches ignoring case; otherwise throws with both values. CurrentState may reload
        /// from DataMgr while it is null.
        /// </summary>
        private void assertState(string jobState)
        {
            if ((CurrentState != null && jobState != null && CurrentState.JobState.ToUpper() == jobState.ToUpper())
                || (CurrentState == null && jobState == null))
            {
                return;
            }

            throw new UpdateServiceException(string.Format("CurrentState:'{0}' Expected:'{1}'", 
                (CurrentState != null) ? CurrentState.JobState : "<null>",
                (jobState != null) ? jobState : "<null>"));
        }
        
        

        /// <summary>
        /// Queuing is only allowed when DataMgr reports no current state.
        /// </summary>
        public Guid QueueUpdate(IUpdateManifest updateManifest)
        {
            assertState(null);
            return DataMgr.Instance.QueueUpdateJob(updateManifest);
        }
        
        public void BeginDownload()
        {
            throw new UpdateServiceException("BeginDownload()");
        }

        public string GetErrorInfo()
        {
            loadCurrentState();

            string errorInfo = null;

            if(state == null)
            {
                throw new UpdateServiceException("No current state found to retrieve error info.");
            }

            return errorInfo;
        }
        
        public void CancelJob()
        {
        }

        public void ReloadState()
        {
            loadCurrentState();
        }

        /// <summary>
        /// Starts installing the current job on the background worker. The state is reloaded first,
        /// and only DOWNLOADED or INSTALLING jobs are accepted; INSTALLING resumes a job left
        /// unfinished, such as after an updater shutdown. Outcomes arrive through
        /// InstallationStatusCallback.
        /// </summary>
        public void InitiateInstallationProcess()
        {
            if (bgwInstall.IsBusy)
            {
                throw new UpdateServiceException("WTF! Background worker is busy -- DEBUG THIS NOW!");
            }

            loadCurrentState();

            if ((state != null) && ((state.JobState == "DOWNLOADED") || (state.JobState == "INSTALLING")))
            {
                bgwInstall.RunWorkerAsync();
                return;
            }

            throw new UpdateServiceException("Invalid JobState!");
        }

        /// <summary>
        /// Returns the first manifest component with the given UID whose version matches, or with
        /// any version when version is null; returns null if none match.
        /// </summary>
        private InstallationComponent getInstallationComponent(Guid componentUid, string version)
        {
            InstallationComponent component = null;

            foreach (InstallationComponent ic in InstallManifest.Components)
            {
                if (ic.UID == componentUid)
                {
                    if ((version == null) || (version == ic.Version))
                    {
                        component = ic;
                        break;
                    }
                }
            }

            return component;
        }


        /// <summary>
        /// Deletes the download folders and component rows of INSTALLED or FAILED jobs, then saves;
        /// the job rows themselves stay. Any exception ends the cleanup silently, leaving changes
        /// unsaved if it happens before the update call.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                using (UpdateClientDataSet ds = new UpdateClientDataSet())
                {
                    DataMgr.Instance.UpdateClientDataSet_GetCompleteUpdateJob(ds, null);
                    foreach (DataRow drR in ds.UpdateJob.Select("JobState='INSTALLED' OR JobState='FAILED'"))
                    {
                        UpdateClientDataSet.UpdateJobRow drUpdateJob = (UpdateClientDataSet.UpdateJobRow)drR;

                        string downloadFolder = string.Format(@"{0}\{1}", DownloadRoot, drUpdateJob["JobDownloadUID"]);
                        // The folder is deleted only when the job has a JobDownloadUID and the
                        // folder exists.
                        if (!drUpdateJob.IsNull("JobDownloadUID") && Directory.Exists(downloadFolder))
                        {
                            Directory.Delete(downloadFolder, true);
                        }

                        foreach (UpdateClientDataSet.JobComponentRow jcr in drUpdateJob.GetJobComponentRows())
                        {
                            jcr.Delete();
                        }
                    }

                    DataMgr.Instance.UpdateClientDataSet_Update(ds);
                }
            }
            catch (Exception)
            {
                // this is a best effort cleanup, we don't care if we fail
            }
        }

        /// <summary>
        /// Recursively deletes a folder if present, ignoring any error.
        /// </summary>
        private void tryDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception)
            {
                // this is a best effort cleanup, we don't care if we fail
            }
        }
    }
}
