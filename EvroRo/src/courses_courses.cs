/*
 * Builds and maintains the licensing tab: installed products, each a LicenceRow under an
 * "Installed Content" header, followed by data-package transfer jobs, each a PackageRow under a
 * second header. fillLicensingList rebuilds the whole list from the content manager's product
 * table and the transfer manager. processLicensing, run by the timer while the tab is selected,
 * updates job rows in place, adds new jobs and drops rows whose job is gone. currentContentJobs
 * records which package UIDs already have a row, so a job is listed once. Row buttons uninstall
 * products, activate or deactivate licenses, install or cancel packages, or open a popup to rename
 * a SCORM course and edit its modules; most end by rebuilding the list.
 */
namespace EvroRo
{
    using System;
    using Galtalio.Desktop.Utils;
    using System.Windows.Controls;
    using EvroRo.Data;
    using EvroRo.Utils;
    using Galtalio.Services.Content.Service;
    using Galtalio.Services.Content.Service.Data;
    using Galtalio.Services.Content.Providable;
    using EvroRo.PackageTransfer;
    using System.Windows.Media;
    using System.Windows;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using System.Collections.Generic;

    public partial class Courses
    {
        #region Props

        /// <summary>
        /// Keyed by package UID; filled by fillLicensingList and processLicensing, emptied per UID
        /// when a job disappears or is cancelled, and cleared entirely on destroy.
        /// </summary>
        IDictionary<Guid, ITransferJob> currentContentJobs = new Dictionary<Guid, ITransferJob>();
        /// <summary>
        /// Module rows of the course in the edit popup; bound to listBoxModules and read back by
        /// buttonSave_Click.
        /// </summary>
        IList<Data.DataSetLessonPlan.ModulesRow> productModules = new List<Data.DataSetLessonPlan.ModulesRow>();

        ITransferManager PackageTransferMgr
        {
            get
            {
                // Read from the portal on every access rather than cached.
                return Portal.thisPortal.PackageTransferMgr;
            }
        }

        #endregion

        #region Handlers

        private void tabControlCourses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also bubbles up from selectors inside the tabs, such as the
            // licensing list; the check looks only at which tab is selected, so those events give
            // the same outcome.
            if (tabItemLicense.IsSelected)
            {
                if (!timer.IsEnabled)
                    timer.Start();
                return;
            }
            timer.Stop();
        }

        private void listBoxLicensing_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, so each load rebuilds the list from current data.
            fillLicensingList();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopping here covers the constructor's enabled timer when the tab is not open;
            // selecting the tab starts it again.
            if (tabItemLicense.IsSelected)
            {
                processLicensing();
            }
            else
            {
                timer.Stop();
            }
        }

        void processLicensing()
        {
            // The manager is advanced first, so the states copied into the rows below reflect this
            // tick.
            PackageTransferMgr.Process();

            // Rows are collected and removed after the loop, because changing Items while
            // enumerating it throws.
            IList<ListBoxItem> rowsToRemove = new List<ListBoxItem>();
            foreach (ListBoxItem row in listBoxLicensing.Items)
            {
                // Header items and the empty-list text are not wrapped in a Border, so they are
                // skipped here.
                Border border = row.Content as Border;
                if (border != null)
                {
                    PackageRow pr = border.Child as PackageRow;
                    if (pr != null)
                    {
                        ITransferJob job = PackageTransferMgr.GetJob(pr.PackageUID);
                        if (job != null)
                        {
                            pr.JobState = job.State;
                            pr.JobProgress = job.Progress;
                            pr.JobError = job.ErrorText;
                            pr.UpdateState();
                        }
                        else
                        {
                            // A package row whose job no longer exists in the transfer manager is
                            // removed from the list and from the map.
                            currentContentJobs.Remove(pr.PackageUID);
                            rowsToRemove.Add(row);
                        }
                    }
                }
            }

            foreach (ITransferJob job in PackageTransferMgr.GetJobs(true))
            {
                if (job.PackageType == EPackageType.DataPackage)
                {
                    // Example: a new job with UID X that is not in the map adds the header if
                    // absent, records X and appends a row; on the next tick X is found and no
                    // second row is made.
                    if (!currentContentJobs.ContainsKey(job.PackageUID))
                    {
                        if (!listBoxLicensing.Items.Contains(hdrItem))
                        {
                            listBoxLicensing.Items.Add(hdrItem);
                        }

                        currentContentJobs.Add(job.PackageUID, job);
                        ListBoxItem lbi = createTransferJobItem(job);
                        listBoxLicensing.Items.Add(lbi);
                    }
                }
            }

            foreach (ListBoxItem lbi in rowsToRemove)
            {
                listBoxLicensing.Items.Remove(lbi);
            }
        }

        /// <summary>
        /// Built once in createLicensing and re-added after each rebuild; hdrItem heads the
        /// transfer jobs, hdrItemInstalled the products.
        /// </summary>
        ListBoxItem hdrItem;
        ListBoxItem hdrItemInstalled;

        void createLicensing()
        {
            try
            {
                this.listBoxLicensing = new ListBox();
                this.listBoxLicensing.Loaded += new RoutedEventHandler(listBoxLicensing_Loaded);

                this.listBoxLicensing.Background = Brushes.Transparent;
                this.listBoxLicensing.BorderBrush = Brushes.Transparent;

                this.listBoxLicensing.Margin = new Thickness(6, 6, 6, 6);

                Border b = new Border();
                b.Background = Brushes.Transparent;
                b.BorderBrush = Brushes.Transparent;
                b.Margin = new Thickness(10, 10, 10, 10);
                b.Child = this.listBoxLicensing;

                this.tabItemLicense.Content = b;

                hdrItem = this.createContentPackagesHeaderItem();
                hdrItemInstalled = createContentPackagesHeaderItemInstalled();

                // This fills the list right away; Loaded fills it again once the list enters the
                // visual tree.
                fillLicensingList();
            }
            catch (Exception ex)
            {
                string method = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(method, ex);
                ErrorDetails.Show(method + "\n" + ex);
            }
        }

        void destroyLicensing()
        {
            // The map is cleared and the tab content detached before resetLicensing disposes each
            // row.
            currentContentJobs.Clear();
            this.tabItemLicense.Content = null;
            resetLicensing();
        }

        void resetLicensing()
        {
            try
            {
                // Each item's Border is detached from the item before its row is disposed; only
                // LicenceRow and PackageRow children are disposed, and other items are simply
                // dropped by the Clear below.
                foreach (ListBoxItem lbi in this.listBoxLicensing.Items)
                {
                    Border b = lbi.Content as Border;
                    if (b != null)
                    {
                        lbi.Content = null;
                        if (b.Child is LicenceRow)
                        {
                            ((LicenceRow)b.Child).Dispose();
                        }
                        else if (b.Child is PackageRow)
                        {
                            ((PackageRow)b.Child).Dispose();
                        }
                    }
                }

                this.listBoxLicensing.Items.Clear();
            }
            catch (Exception ex)
            {
                string method = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(method, ex);
                ErrorDetails.Show(method + "\n" + ex);
            }
        }

        void fillLicensingList()
        {
            // resetLicensing empties the list, so the header checks below find the headers missing
            // and add them fresh.
            resetLicensing();

            if (!this.listBoxLicensing.Items.Contains(this.hdrItemInstalled))
            {
                listBoxLicensing.Items.Add(this.hdrItemInstalled);
            }

            DataSetProduct.ProductDataTable ProductsTable = ContentManagerFactory.Instance.ProductsTable;
            ContentManager ContentMgr = ContentManagerFactory.Instance.ContentMgr;

            foreach (DataSetProduct.ProductRow row in ProductsTable)
            {
                LicenceRow lr = new LicenceRow();
                lr.buttonLaunchLicensing.Click += new RoutedEventHandler(buttonLaunchLicensing_Click);
                lr.buttonUninstall.Click += new RoutedEventHandler(buttonUninstall_Click);
                // Products below Trial license status, or past Initialized content status, get no
                // licensing object; the rest are initialized with the licensor's entry for their
                // ProductUID.
                if (row.ContentLicenseStatus < ContentLicenseStatus.Trial || row.ContentStatus > ContentStatus.Initialized)
                {
                    lr.Initialize(row, null);
                }
                else
                {
                    lr.Initialize(row, ContentMgr.ProductContentLicensor.LicensingByProduct(row.ProductUID));
                }

                Border b = new Border();
                b.Style = (Style)this.FindResource("BorderRoundBlackAni");
                b.Margin = new Thickness(1, 1, 1, 1);
                b.Child = lr;

                ListBoxItem lbi = new ListBoxItem();
                lbi.Content = b;
                lbi.Style = (Style)this.FindResource("ListBoxItemLicense");
                lbi.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                lbi.VerticalContentAlignment = VerticalAlignment.Stretch;
                // The item's Tag gets the same licensing object, or null, by the same test as
                // above.
                if (row.ContentLicenseStatus < ContentLicenseStatus.Trial || row.ContentStatus > ContentStatus.Initialized)
                {
                    lbi.Tag = null;
                }
                else
                {
                    lbi.Tag = ContentMgr.ProductContentLicensor.LicensingByProduct(row.ProductUID);
                }
                this.listBoxLicensing.Items.Add(lbi);
            }

            // With no products, a plain text item follows the installed header in place of product
            // rows.
            if (ProductsTable.Rows.Count <= 0)
            {
                TextBlock tb = new TextBlock();

                tb.Text = "No training content has been installed. Go to the \"Catalog\" panel to download courses," +
                    " or the \"Import\" panel to import a SCORM course.";
                
                ListBoxItem lbi = new ListBoxItem();
                lbi.Content = tb;
                lbi.Style = (Style)this.FindResource("ListBoxItemLicense");
                lbi.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                lbi.VerticalContentAlignment = VerticalAlignment.Stretch;
                this.listBoxLicensing.Items.Add(lbi);
            }

            // After the reset the list holds no job rows, so every data-package job gets a row
            // here, while the map only gains UIDs it lacks.
            foreach (ITransferJob job in PackageTransferMgr.GetJobs(true))
            {
                if (job.PackageType == EPackageType.DataPackage)
                {
                    if (!listBoxLicensing.Items.Contains(hdrItem))
                    {
                        listBoxLicensing.Items.Add(hdrItem);
                    }

                    // A job still marked as unpacking when the list is rebuilt is set to Cancel at
                    // 100 % and committed, so it is not shown as an active install.
                    if (job.State == EJobState.JOB_UNPACKING)
                    {
                        job.State = EJobState.Cancel;
                        job.Progress = 100;
                        PackageTransferMgr.Commit();
                    }

                    ListBoxItem lbi = createTransferJobItem(job);
                    this.listBoxLicensing.Items.Add(lbi);

                    if (!currentContentJobs.ContainsKey(job.PackageUID))
                    {
                        currentContentJobs.Add(job.PackageUID, job);
                    }
                }
            }
        }

        ListBoxItem createTransferJobItem(ITransferJob job)
        {
            // The row starts from the job's current state and progress; later updates come from
            // processLicensing.
            PackageRow pr = new PackageRow(job.PackageUID, job.PackageType, job.Name, job.State, job.Progress);
            pr.Initialize();
            pr.btnCancel.Click += new RoutedEventHandler(licensing_btnCancel_Click);
            pr.btnInstall.Click += new RoutedEventHandler(licensing_btnInstall_Click);
            // The ListBoxItem, Border, PackageRow nesting built here is what processLicensing,
            // lockLicenseRows and the cancel handler walk through.
            Border b = new Border();
            b.Style = (Style)this.FindResource("BorderRoundBlackAni");
            b.Margin = new Thickness(1, 1, 1, 1);
            b.Child = pr;

            ListBoxItem lbi = new ListBoxItem();
            lbi.Content = b;
            lbi.Style = (Style)this.FindResource("ListBoxItemLicense");
            lbi.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            lbi.VerticalContentAlignment = VerticalAlignment.Stretch;
            return lbi;
        }

        ListBoxItem createContentPackagesHeaderItem()
        {
            // Unlike job rows, header items hold the header row directly with no Border, which
            // keeps them out of the row loops.
            ContentPackagesHeaderRow cphr = new ContentPackagesHeaderRow();
            // This header keeps the label text the header row has by default; the installed header
            // below overrides it.
            cphr.lblHeader.Foreground = Brushes.WhiteSmoke;

            ListBoxItem lbi = new ListBoxItem();
            lbi.Content = cphr;
            lbi.Style = (Style)this.FindResource("ListBoxItemLicense");
            lbi.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            lbi.VerticalContentAlignment = VerticalAlignment.Stretch;
            return lbi;
        }

        ListBoxItem createContentPackagesHeaderItemInstalled()
        {
            ContentPackagesHeaderRow cphr = new ContentPackagesHeaderRow();
            cphr.lblHeader.Foreground = Brushes.WhiteSmoke;
            cphr.lblHeader.Content = "Installed Content";

            ListBoxItem lbi = new ListBoxItem();
            lbi.Content = cphr;
            lbi.Style = (Style)this.FindResource("ListBoxItemLicense");
            lbi.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            lbi.VerticalContentAlignment = VerticalAlignment.Stretch;
            return lbi;
        }

        void buttonUninstall_Click(object sender, RoutedEventArgs e)
        {
            // The blur covers the confirmation and the whole uninstall, and ends when the using
            // block exits, also on error.
            using (BlurThis bt = new BlurThis(this, 500))
            {
                try
                {
                    MessageBoxResult mbr = MessageBoxEX.Show("Are you sure you want to uninstall?  This package will be removed from your computer and will have to be reinstalled to be used again.", "Uninstall!?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (mbr == MessageBoxResult.Yes)
                    {
                        string productUID = "";
                        int productID;
                        string sPath;
                        bool blnScorm;

                        Button b = (Button)sender;
                        // The sender's Tag is expected to hold its LicenceRow; otherwise the cast
                        // throws and the outer catch logs and shows the error.
                        LicenceRow lr = (LicenceRow)b.Tag;
                        // These values are read before the product is uninstalled and the list
                        // rebuilt, which disposes the row they come from.
                        productUID = lr.Product.ProductUID;
                        productID = lr.Product.ProductID;
                        sPath = lr.Product.Path;
                        // Products whose Version is "scorm" are treated as SCORM imports; their
                        // Path is itself the folder to delete.
                        blnScorm = lr.Product.Version == "scorm" ? true : false;

                        // A product with a licensing object is deactivated and then uninstalled
                        // through the content manager; one without is deleted straight from the
                        // database and the content manager reinitialized.
                        if (lr.License != null)
                        {
                            lr.License.Deactivate(true);
                            ContentManagerFactory.Instance.UnInstallProduct(productUID);
                        }
                        else
                        {
                            DataMgrSqliteCTV.Instance.DDM_DeleteProduct(productID);
                            ContentManagerFactory.Instance.ReInitialize();
                        }

                        // The manifest sync, list rebuild and lesson plan notice run for both
                        // branches.
                        Portal.thisPortal.SynchronizeManifest();

                        fillLicensingList();

                        if (RefreshLessonPlan != null)
                        {
                            RefreshLessonPlan();
                        }
                        

                        // Files are deleted last, after the records are gone; any error from
                        // deleting them is ignored.
                        try
                        {
                            if(blnScorm == true)
                            {
                                System.IO.Directory.Delete(sPath, true);
                            }
                            else
                            {
                                // For other products the folder containing Path is removed, with
                                // any "file:\" text taken out of the folder name.
                                System.IO.Directory.Delete(System.IO.Path.GetDirectoryName(sPath)
                                .Replace("file:\\", ""), true);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                catch (Exception ex)
                {
                    string method = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                    CDELogging.CDELOG_WriteLogEntry(method, ex);
                    ErrorDetails.Show(method + "\n" + ex);
                }
            }
        }

        void buttonLaunchLicensing_Click(object sender, RoutedEventArgs e)
        {
            using (BlurThis bt = new BlurThis(this, 500))
            {
                try
                {
                    Button b = (Button)sender;
                    LicenceRow lr = (LicenceRow)b.Tag;

                    // Only non-SCORM products with a licensing object act on licensing here; a
                    // non-SCORM row without one does nothing.
                    if (lr.Product.Version != "scorm")
                    {
                        if (lr.License != null)
                        {
                            // Toggle Deactivate/Activate.
                            if (lr.Product.ContentLicenseStatus >= ContentLicenseStatus.Activated)
                            {
                                lr.License.Deactivate(false);
                            }
                            else
                            {
                                lr.License.PromptLicense();
                            }

                            // Either way the content manager is reinitialized and the list
                            // rebuilt, so the row reflects the new license status.
                            ContentManagerFactory.Instance.ReInitialize();
                            fillLicensingList();

                            if (RefreshLessonPlan != null)
                            {
                                RefreshLessonPlan();
                            }
                        }
                    }
                    //editing a scorm course name and module names
                    else
                    {
                        // The button is passed so the popup can be centered on it.
                        editImportedCourse(lr.Product, b);
                    }
                }
                catch (Exception ex)
                {
                    string method = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                    CDELogging.CDELOG_WriteLogEntry(method, ex);
                    ErrorDetails.Show(method + "\n" + ex);
                }
            }
        }

        void licensing_btnInstall_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            // The button sits in a Grid, inside the Border of the PackageRow.
            Grid g = (Grid)b.Parent;
            PackageRow pr = (g.Parent as Border).Parent as PackageRow;
            Guid uid = pr.PackageUID;

            // All package rows are locked during installation; if InstallPackage returns false
            // they are unlocked at once, and when it returns true they stay locked here.
            lockLicenseRows(true);
            if (!Portal.thisPortal.InstallPackage(uid))
            {
                lockLicenseRows(false);
            }
        }

        void lockLicenseRows(bool isLocked)
        {
            // Only PackageRow items change; product rows, headers and text items are skipped.
            foreach (ListBoxItem lbi in listBoxLicensing.Items)
            {
                Border border = lbi.Content as Border;
                if (border != null)
                {
                    PackageRow pr = border.Child as PackageRow;
                    if (pr != null)
                    {
                        pr.IsLocked = isLocked;
                    }
                }
            }
        }

        void licensing_btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            // The button is disabled first so a second click cannot repeat the cancel; it stays
            // disabled when the portal handles an unpacking job.
            b.IsEnabled = false;
            Grid g = (Grid)b.Parent;
            PackageRow pr = (g.Parent as Border).Parent as PackageRow;
            
            if(pr != null)
            {
                // Waiting, ready and failed jobs are deleted and their row removed; a package being
                // unpacked is instead handed to the portal to cancel.
                if (pr.JobState == EJobState.Wait || pr.JobState == EJobState.Ready ||
                    pr.JobState == EJobState.Cancel || pr.JobState == EJobState.Error)
                {
                    ITransferJob job = PackageTransferMgr.GetJob(pr.PackageUID);
                    if (job != null)
                    {
                        // The job may already be gone from the manager; the row and map entry are
                        // removed either way.
                        PackageTransferMgr.DeleteJob(job);
                    }
                    currentContentJobs.Remove(pr.PackageUID);
                    Border border = (Border)pr.Parent;
                    ListBoxItem lbi = (ListBoxItem)border.Parent;
                    this.listBoxLicensing.Items.Remove(lbi);
                    // When no tracked jobs remain, the job header is removed as well.
                    if (currentContentJobs.Count == 0 && this.listBoxLicensing.Items.Contains(hdrItem))
                    {
                        this.listBoxLicensing.Items.Remove(hdrItem);
                    }
                }
                else if (pr.JobState == EJobState.JOB_UNPACKING)
                {
                    Portal.thisPortal.CancelPackageInstallation();
                }
            }
        }

        void editImportedCourse(DataSetProduct.ProductRow product, Button button)
        {
            Data.DataSetLessonPlan.ModulesDataTable dtModules = new Data.DataSetLessonPlan.ModulesDataTable();
            // All modules are loaded, then filtered in memory to the product's ProductID.
            DataMgrSqliteCTV.Instance.DDM_GetModules(dtModules);

            // The old list is cleared and replaced by a new one, and the ListBox is rebound to
            // that new list.
            productModules.Clear();
            productModules = dtModules.Cast<Data.DataSetLessonPlan.ModulesRow>()
                .Where(m => m.ProductID == product.ProductID)
                .ToList();
            
            textBoxProductName.Text = product.Name;
            // The product row travels in the text box's Tag to buttonSave_Click.
            textBoxProductName.Tag = product;
            listBoxModules.ItemsSource = productModules;

            popupModuleEdit.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            popupModuleEdit.PlacementTarget = button;
            popupModuleEdit.IsOpen = true;

            // The popup opens first so the expand animation plays on its grid; closing runs in
            // reverse through animExpandOut_Completed.
            animationExpandIn.Begin(gridPopupEdit);
        }

        void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // The collapse starts at once and closes the popup when it finishes, while the saves
            // below run now.
            animationExpandOut.Begin(gridPopupEdit);

            DataSetProduct.ProductRow product = (DataSetProduct.ProductRow)textBoxProductName.Tag;

            //update the name of the product
            if (product != null && product.Name != textBoxProductName.Text && textBoxProductName.Text.Length > 0)
            {
                DataMgrSqliteCTV.Instance.DDM_SetTableColumnName(product.ProductID, "Product", textBoxProductName.Text);

                int curriculumID = DataMgrSqliteCTV.Instance.DDM_GetCurriculumIDByProductID(product.ProductID);

                DataMgrSqliteCTV.Instance.DDM_SetTableColumnName(curriculumID, "Curriculum", textBoxProductName.Text);
            }

            foreach (Data.DataSetLessonPlan.ModulesRow moduleRow in productModules)
            {
                // Only rows that change tracking marks Modified are written; a module with an
                // emptied name keeps its stored name but still has its size saved.
                if (moduleRow.RowState == DataRowState.Modified)
                {
                    //update the module names and dimensions
                    if (moduleRow.Name.Length > 0)
                    {
                        DataMgrSqliteCTV.Instance.DDM_SetTableColumnName(moduleRow.ModuleID, "Module", moduleRow.Name);
                    }

                    DataMgrSqliteCTV.Instance.DDM_SetModuleDimensions(moduleRow.ModuleID, moduleRow.Width, moduleRow.Height);
                }
            }

            // The content is reloaded and the list rebuilt, then the portal refreshes its lesson
            // plan.
            ContentManagerFactory.Instance.ReInitialize();
            fillLicensingList();
            Portal.thisPortal.RefreshLessonPlan(false);
        }

        void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling only closes the popup; edits already made to the bound module rows are
            // not written.
            this.animationExpandOut.Begin(this.gridPopupEdit);
        }

        void animExpandOut_Completed(object sender, EventArgs e)
        {
            popupModuleEdit.IsOpen = false;
        }

        #endregion
    }
}
