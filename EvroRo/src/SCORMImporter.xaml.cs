/*
 * Loads a zipped SCORM package's imsmanifest.xml into a tree of TrainingPlanItem objects
 * (curriculum, then activities, then modules) and shows it as editable rows in listboxLessonPlan.
 * The user can rename modules, set durations and open an edit popup on the same objects before
 * importing. Import runs on a worker thread: it extracts the whole zip into a new GUID-named
 * content folder, writes product, curriculum, activity and module records to the database, gives
 * the curriculum to every user and then refreshes the portal on the UI thread. ScormCourse and
 * scormCourseFullPath carry the state from the open step to the import step, so a course must be
 * opened before it can be imported.
 */
namespace EvroRo
{
    using System;
    using System.Reflection;
    using System.Data;
    using System.Xml.Linq;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Avalon.Windows.Controls;
    using System.Windows.Threading;
    using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
    using DialogResult = System.Windows.Forms.DialogResult;
    using MethodInvoker = System.Windows.Forms.MethodInvoker;
    using Galtalio.Desktop.Utils;
    using EvroRo.Data;
    using EvroRo.Utils;

    /// <summary>
    /// The SCORM importer user control used when users wish to import an existing SCORM 1.2 compliant course.
    /// </summary>
    public partial class SCORMImporter : UserControl, IDisposable
    {

        /// <summary>
        /// Serialized copy of the gridModuleRowTemplate element; addModuleRow parses it again for
        /// each module, because a WPF element can have only one parent and cannot be reused across
        /// rows.
        /// </summary>
        string moduleTemplateXaml = "";
        /// <summary>
        /// Shared expand-in animation, started on the edit popup's grid and on the import overlay
        /// border.
        /// </summary>
        private Storyboard animationBounceIn;
        private Storyboard animationBounceOut;

        //dynamic objects
        TrainingPlanItem ScormCourse = null;
        /// <summary>
        /// Zip path kept from the open dialog so the import can read the package again from disk.
        /// </summary>
        private string scormCourseFullPath = "";
        public SCORMImporter()
        {
            this.InitializeComponent();

            // Saved after InitializeComponent, so the string holds the template as it was loaded
            // from XAML.
            moduleTemplateXaml = System.Windows.Markup.XamlWriter.Save(gridModuleRowTemplate);
            animationBounceIn = AnimationHelper.CreateExpandIn();
            animationBounceOut = AnimationHelper.CreateExpandOut();
            // Closing the edit popup is left to this handler, so the popup stays open until the
            // bounce-out animation has finished playing.
            animationBounceOut.Completed += new EventHandler(animationBounceOut_Completed);
        }


        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion


        private void buttonOpenCourse_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                // The preview and the loaded course are cleared before the dialog opens, so
                // cancelling or a zip that does not load leaves nothing to import.
                listboxLessonPlan.Items.Clear();
                ScormCourse = null;
                buttonImportCourse.IsEnabled = false;

                // WinForms dialog; its ShowDialog returns DialogResult rather than bool, which is
                // why DialogResult is aliased above.
                OpenFileDialog fDlg = new OpenFileDialog();
                fDlg.DefaultExt = ".zip";
                fDlg.Filter = "Zipped SCORM Course (*.zip)|*.zip";
                fDlg.CheckFileExists = true;

                DialogResult res = fDlg.ShowDialog();

                if(res == DialogResult.OK)
                {
                    scormCourseFullPath = fDlg.FileName;

                    // The zip is read from the stream the dialog opens, and both that zip and the
                    // memory stream are disposed when either using block exits, including the
                    // early return below.
                    using (Ionic.Utils.Zip.ZipFile zip = Ionic.Utils.Zip.ZipFile.Read(fDlg.OpenFile()))
                    {
                        using (Stream manifestStream = new MemoryStream())
                        {

                            // The manifest must sit at the zip root under this exact name; a copy
                            // inside a subfolder does not match.
                            if (!zip.EntryFilenames.Contains("imsmanifest.xml"))
                            {
                                MessageBoxEX.Show("Unable to load course, it doesn't appear to be in the correct format.  Missing 'imsmanifest.xml'.", "Unable to load course!", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }

                            zip.Extract("imsmanifest.xml", manifestStream);

                            // Extract leaves the position at the end of the written data, so it is
                            // rewound before reading.
                            manifestStream.Seek(0, SeekOrigin.Begin);

                            byte[] mdata = new byte[manifestStream.Length];
                            manifestStream.Read(mdata, 0, mdata.Length);
                           
                            // Rewound again because the byte read above moved the position to the
                            // end and the StreamReader must start at the first byte.
                            manifestStream.Seek(0, SeekOrigin.Begin);



                            // The manifest is decoded as UTF-8 unless a byte-order mark names
                            // another encoding; the mark itself is dropped.
                            string imsmanifesttext = new StreamReader(manifestStream).ReadToEnd();
                            XElement imsmanifest = XElement.Parse(imsmanifesttext);
                            // Built as "{uri}" so that appending a local name yields the
                            // "{uri}local" string form that converts to a namespaced XName; for a
                            // manifest with no namespace it is "{}", which matches names with an
                            // empty namespace.
                            string ns = "{" + imsmanifest.Name.Namespace.NamespaceName + "}";

                            // Without organizations, ScormCourse stays null and the preview stays
                            // empty; the import handler reports this case when clicked.
                            if(imsmanifest.Element(ns + "organizations") != null)
                            {
                                // Element returns only the first organization, so any further
                                // organizations in the manifest are ignored. A missing
                                // organization or title throws, and the catch below logs and shows
                                // the error.
                                ScormCourse = new TrainingPlanItem() { ItemType = TrainingPlanItem.PlanItemType.Curriculum, Name = imsmanifest.Element(ns + "organizations").Element(ns + "organization").Element(ns + "title").Value, Description = System.IO.Path.GetFileName(fDlg.FileName), SubItems = new List<TrainingPlanItem>() };
                                addCurriculumRow(ScormCourse);

                                // Only direct item children of the organization are walked here;
                                // deeper levels are reached through processLessonPlanItem
                                // recursion.
                                foreach (XElement i in imsmanifest.Element(ns + "organizations").Element(ns + "organization").Elements(ns + "item"))
                                {
                                    processLessonPlanItem(i, ScormCourse, imsmanifest, false);
                                }

                            }


                            manifestStream.Close();

                            // Reached only after the whole tree was built, so an exception during
                            // parsing leaves the import button disabled.
                            buttonImportCourse.IsEnabled = true;

                        }
                    }
                }
            } 
            catch(Exception ex)
            {
                // Reports the handler as the control's Name plus this method's name for the log
                // entry and the error window.
                string callingMethod = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(callingMethod, ex);
                ErrorDetails.Show(callingMethod + "\n" + ex);
            }
        }

        /// <summary>
        /// Builds one manifest item into the plan tree and the preview list. An item with no
        /// identifierref becomes an activity, or adds to the activity it sits in, and its child items
        /// are walked with hasActivity true.
        /// An item with identifierref becomes a module.
        /// </summary>
        private void processLessonPlanItem(XElement item, TrainingPlanItem parent, XElement imsmanifest, bool hasActivity)
        {
            // Uses the item's own namespace, so the title and nested item lookups match whatever
            // namespace the manifest declares.
            string ns = "{" + item.Name.Namespace.NamespaceName + "}";
            // Throws if an item has no identifier attribute; the exception rises to the caller's
            // catch.
            string identifier = item.Attribute("identifier").Value;

            if (item.Attribute("identifierref") == null)
            {
                //Activity row; a group inside an activity adds its modules to that activity, as
                //the plan has no deeper level
                TrainingPlanItem activity = hasActivity ? parent : new TrainingPlanItem()
                {
                    ItemType = TrainingPlanItem.PlanItemType.Activity,
                    Name = item.Element(ns + "title").Value,
                    SubItems = new List<TrainingPlanItem>()
                };

                if (!hasActivity)
                {
                    parent.SubItems.Add(activity);
                    addActivityRow(activity);
                }

                // Example: group A holding modules B and C gives activity A with B and C; group E
                // nested inside A with module F puts F into A as well.
                foreach (XElement i in item.Elements(ns + "item")) //activities, currently is top level bookmark for each module
                {
                    processLessonPlanItem(i, activity, imsmanifest, true);
                }
            }
            else if (item.Attribute("identifierref") != null) //module row
            {

                TrainingPlanItem activity = null;

                // A module with no enclosing activity gets an activity of its own named after the
                // module title, so every module still sits two levels below the curriculum as the
                // import loop expects. Example: a top-level module D gives activity D containing
                // module D.
                if (!hasActivity)
                {
                    activity = new TrainingPlanItem() { ItemType = TrainingPlanItem.PlanItemType.Activity, Name = item.Element(ns + "title").Value, SubItems = new List<TrainingPlanItem>() };
                    parent.SubItems.Add(activity);
                    addActivityRow(activity);
                }

                string itemdetails = "";
                foreach (XElement d in item.Elements())
                {
                    itemdetails += d.Name.LocalName.ToUpper() + ": " + d.Value + "\n";
                }


                string idref = item.Attribute("identifierref").Value;
                // Only resources whose identifier equals the item's identifierref and whose type
                // is exactly "webcontent" match; First throws if none does, and a resource missing
                // either attribute throws while being checked.
                XElement resource = imsmanifest.Descendants(ns + "resource").Where(x => x.Attribute("identifier").Value == idref && x.Attribute("type").Value == "webcontent").First();

                itemdetails += "HREF:\n" + resource.Attribute("href").Value + "\n";


                // Description starts as the title, which the overview popup shows. Duration starts
                // at 0 for the user to fill in, and Width and Height are fixed numbers saved as
                // the module's dimensions on import.
                TrainingPlanItem module = new TrainingPlanItem
                {
                    ItemType = TrainingPlanItem.PlanItemType.Module,
                    Name = item.Element(ns + "title").Value,
                    Description = item.Element(ns + "title").Value,
                    Duration = 0,
                    Width = 1002,
                    Height = 632,
                    Element = item,
                    URL = resource.Attribute("href").Value
                };

                // activity is set only when this call created one; otherwise parent is already the
                // activity the module belongs to.
                if (activity != null)
                    activity.SubItems.Add(module);
                else
                    parent.SubItems.Add(module);

                addModuleRow(module);

            }
        }

        private void addModuleRow(TrainingPlanItem module)
        {
            // Each parse yields a fresh grid. Names declared in the template are registered on the
            // parsed root, so FindName on g finds the row's controls.
            Grid g = (Grid)XamlReader.Parse(moduleTemplateXaml);
            // Child controls inherit this DataContext, so the Name and Duration bindings below
            // read and write the module object itself.
            g.DataContext = module;
            g.Tag = module;

            Image moduleImage = (Image)g.FindName("imageModule");
            moduleImage.Style = (Style)FindResource("ModuleUnCheck");

            Button overviewButton = (Button)g.FindName("buttonOverview");
            overviewButton.Style = (Style)FindResource("ButtonInvisible");
            // The button's Tag carries the module to the click handlers, which read it back from
            // the sender.
            overviewButton.Tag = module;
            overviewButton.Click += new RoutedEventHandler(buttonOverview_Click);
            Image overviewImage = (Image)overviewButton.Content;
            overviewImage.Style = (Style)FindResource("OverviewImage");

            Button editButton = (Button)g.FindName("buttonLaunch");
            editButton.Style = (Style)FindResource("ButtonGreen");
            editButton.Tag = module;
            editButton.Click += new RoutedEventHandler(buttonEdit_Click);


            TextBox moduleName = (TextBox)(g.FindName("textBoxModuleName"));
            moduleName.Style = (Style)FindResource("TextBoxEditing");
            // Two-way by default for TextBox.Text, so a rename here changes the Name that the
            // import later saves.
            moduleName.SetBinding(TextBox.TextProperty, "Name");

            TextBox moduleDuration = (TextBox)(g.FindName("textBoxModuleDuration"));
            moduleDuration.Style = (Style)FindResource("TextBoxEditing");
            moduleDuration.SetBinding(TextBox.TextProperty, "Duration");
            // Keystrokes that are not integers are dropped before reaching the Duration binding.
            moduleDuration.PreviewTextInput += new TextCompositionEventHandler(TextBoxNumericOnly_PreviewTextInput);

            ListBoxItem li = new ListBoxItem();
            li.Content = g;
            li.Style = (Style)FindResource("ListBoxItemModule");
            li.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            li.VerticalContentAlignment = VerticalAlignment.Stretch;
            listboxLessonPlan.Items.Add(li);

            

        }


        /// <summary>
        /// Adds an editable header row whose text box is bound to the activity's Name.
        /// </summary>
        private void addActivityRow(TrainingPlanItem activity)
        {
            TextBox activityName = new TextBox();
            activityName.Style = (Style)FindResource("TextBoxEditing");
            activityName.Tag = activity;
            activityName.SetBinding(TextBox.TextProperty, "Name");
            // The binding is set before DataContext; it resolves once the DataContext is assigned,
            // so the order does not matter.
            activityName.DataContext = activity;

            ListBoxItem li = new ListBoxItem();
            li.Content = activityName;
            li.Style = (Style)FindResource("ListItemGroupHeader");
            listboxLessonPlan.Items.Add(li);

        }

        /// <summary>
        /// Adds the curriculum's header row: a short blue bar with the editable name placed 12
        /// units to its right in the same grid cell.
        /// </summary>
        private void addCurriculumRow(TrainingPlanItem curriculum)
        {
            Rectangle curriculumDividingLine = new Rectangle
            {
                Height = 3,
                Width = 10,
                Fill = Brushes.Blue,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            TextBox curriculumName = new TextBox();
            curriculumName.Style = (Style)FindResource("TextBoxEditing");
            curriculumName.Margin = new Thickness(12,0,0,0);
            curriculumName.Tag = curriculum;
            // No DataContext on the text box itself; the path resolves through the grid's
            // DataContext set below.
            curriculumName.SetBinding(TextBox.TextProperty, "Name");

            Grid g = new Grid();
            g.DataContext = curriculum;
            g.Tag = curriculum;
            g.Children.Add(curriculumDividingLine);
            g.Children.Add(curriculumName);

            ListBoxItem li = new ListBoxItem();
            li.Content = g;
            li.Style = (Style)FindResource("ListItemGroupRow");

            listboxLessonPlan.Items.Add(li);
        }

        /// <summary>
        /// Marks input handled, which stops it, whenever the typed text is not a whole Int32.
        /// Example: "7" passes; "-", "." and "a" are blocked.
        /// </summary>
        private void TextBoxNumericOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int result;
            e.Handled = !Int32.TryParse(e.Text, out result);
        }

        
        private void buttonOverview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                TrainingPlanItem module = (TrainingPlanItem)button.Tag;


                // Fallback text shown only when the module's Description is empty.
                string description = "No description available.";

                if (module != null)
                {
                    // Description is the manifest title here, so the fallback appears only for an
                    // empty title.
                    if (module.Description.Length > 0)
                    {
                        description = module.Description;
                    }
                    // The overview always uses the package_noimage resource's image, since
                    // manifests supply none.
                    ModuleInfo.Show(description, module.Name, ((Image)FindResource("package_noimage")).Source, popUpModuleOverview);
                }
            }
            catch (Exception ex)
            {
                string callingMethod = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(callingMethod, ex);
                ErrorDetails.Show(callingMethod + "\n" + ex);
            }
        }


        private void buttonEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                TrainingPlanItem module = (TrainingPlanItem)button.Tag;

                if (module != null)
                {
                    // The edit popup's fields bind through this DataContext, so edits there change
                    // the same module the row shows.
                    stackPanelEditModule.DataContext = module;
                    popupModuleEdit.Placement = PlacementMode.Center;
                    popupModuleEdit.PlacementTarget = button;
                    popupModuleEdit.IsOpen = true;
                    // The animation is started on the popup's inner grid after the popup opens, so
                    // the grid is in the visual tree when it runs.
                    animationBounceIn.Begin(gridPopupEdit);
                }
            }
            catch (Exception ex)
            {
                string callingMethod = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(callingMethod, ex);
                ErrorDetails.Show(callingMethod + "\n" + ex);
            }
        }

        /// <summary>
        /// Builds a text summary of a manifest item. Items with identifierref list each child
        /// element as "name:  value" and the matching webcontent href; other elements named item
        /// list their title and then the summaries of their child items, recursively. Anything else
        /// returns just a newline.
        /// </summary>
        private string processItem(XElement item, XElement imsmanifest)
        {
            string ret = "\n";
            string ns = "{" + item.Name.Namespace.NamespaceName + "}";

            string identifier = item.Attribute("identifier").Value;

            if (item.Attribute("identifierref") != null)
            {
                foreach (XElement d in item.Elements())
                {
                    ret += d.Name.LocalName + ":  " + d.Value + "\n";
                }

                string idref = item.Attribute("identifierref").Value;
                // Same resource match as in processLessonPlanItem: identifier equal to the
                // identifierref and type "webcontent", with First throwing when nothing matches.
                XElement resource = imsmanifest.Descendants(ns + "resource").Where(x => x.Attribute("identifier").Value == idref && x.Attribute("type").Value == "webcontent").First();

                ret += "Href:  " + resource.Attribute("href").Value + "\n";
            }
            else if (item.Name.LocalName == "item")
            {
                ret += "Title:  " + item.Element(ns + "title").Value + "\n";
                ret += "Sub Items:\n";

                foreach (XElement i in item.Elements(ns + "item"))
                {
                    ret += processItem(i, imsmanifest);
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds a list-view row for a manifest item. Items with identifierref get one text block
        /// per child element plus the href inside a styled border; group items get a larger title
        /// on a dim gray background and recurse into their child items, each building its own row.
        /// </summary>
        private void addItemRow(XElement item, XElement imsmanifest)
        {
            ListViewItem li = new ListViewItem();
            StackPanel rowPanel = new StackPanel();
            rowPanel.Orientation = Orientation.Horizontal;
            li.Content = rowPanel;

            string ns = "{" + item.Name.Namespace.NamespaceName + "}";

            string identifier = item.Attribute("identifier").Value;

            if (item.Attribute("identifierref") != null)
            {
                foreach (XElement d in item.Elements())
                {
                    TextBlock t = new TextBlock() { Text = d.Name.LocalName + ":\n" + d.Value, Margin = new Thickness(5) };
                    rowPanel.Children.Add(t);
                }

                string idref = item.Attribute("identifierref").Value;
                XElement resource = imsmanifest.Descendants(ns + "resource").Where(x => x.Attribute("identifier").Value == idref && x.Attribute("type").Value == "webcontent").First();

                TextBlock t1 = new TextBlock() { Text = "href:\n" + resource.Attribute("href").Value, Margin = new Thickness(5) };
                rowPanel.Children.Add(t1);

                Border b = new Border();
                b.Style = (Style)FindResource("BorderRoundBlackAni2");
                // The border replaces the plain panel as the row's content, and the panel becomes
                // the border's child below.
                li.Content = b;
                li.HorizontalAlignment = HorizontalAlignment.Stretch;
                li.HorizontalContentAlignment = HorizontalAlignment.Stretch;

                b.Child = rowPanel;
            }
            else if (item.Name.LocalName == "item")
            {
                // Title size is two units above the control's current FontSize.
                rowPanel.Children.Add(new TextBlock() { Text = item.Element(ns + "title").Value, FontSize = FontSize + 2 });
                li.Background = Brushes.DimGray;

                foreach (XElement i in item.Elements(ns + "item"))
                {
                    addItemRow(i, imsmanifest);
                }
            }
        }


        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Only starts the closing animation; the popup is closed in the Completed handler.
            animationBounceOut.Begin(gridPopupEdit);
        }

        private void animationBounceOut_Completed(object sender, EventArgs e)
        {
            popupModuleEdit.IsOpen = false;
        }

        private void buttonImportCourse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ScormCourse is null when no manifest has been opened or when the last one had no
                // organizations.
                if (ScormCourse == null)
                {
                    MessageBoxEX.Show("SCORM course wasn't loaded correctly, so it can not be imported at this time", "Can not import", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The package is read again from disk during import, so a file moved or deleted
                // since opening is caught here.
                if(!File.Exists(scormCourseFullPath))
                {
                    MessageBoxEX.Show("SCORM course doesn't appear to exists anymore.", "Can not fine course", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                DispatcherTimer timerDLwait = new DispatcherTimer();
                // Progress is not measured; the bar only cycles to show the import is still
                // running.
                ProgressBar progressBarDLwait = new ProgressBar(){Height=30 };
                TaskDialog createTaskManagerDialog = new TaskDialog() 
                { 
                    Foreground = Brushes.Black, 
                    Title = "Importing Course", 
                    Header = "Importing Course, please wait...", 
                    Content = progressBarDLwait, 
                    StandardButtons = TaskDialogButtons.None, 
                    AllowDialogCancellation = true, 
                    Owner = this 
                };

                // Delegate BeginInvoke runs the import on a thread-pool thread and calls
                // importComplete on that thread when it returns, even if the import ended in its
                // own catch.
                MethodInvoker methodInvokerCourse = delegate()
                {
                    importSCORMCourse(scormCourseFullPath);
                    return;
                };

                AsyncCallback importComplete = delegate(IAsyncResult ar)
                {
                    // The callback runs off the UI thread, so hiding the overlay is sent to the
                    // Dispatcher. Invoke waits until the UI thread is free, which means this
                    // cannot run before this click handler has finished showing the overlay and
                    // starting the timer.
                    this.Dispatcher.Invoke(new MethodInvoker(delegate
                    {
                        timerDLwait.Stop();
                        screen.Visibility = System.Windows.Visibility.Hidden;
                        Panel.SetZIndex(screen, 0);

                        inlineBorder.Visibility = System.Windows.Visibility.Hidden;
                        Panel.SetZIndex(inlineBorder, 0);
                        // Removing the dialog from inline leaves the host empty for the next
                        // import.
                        inline.Child = null;
                    }));
                };


                // Started before the overlay is shown; the worker never touches the UI without
                // going through the Dispatcher.
                methodInvokerCourse.BeginInvoke(importComplete, null);

                // The task dialog is shown inside the page's inline host rather than as a separate
                // window.
                inline.Child = createTaskManagerDialog;

                screen.Visibility = System.Windows.Visibility.Visible;
                // Z-index 99 puts the screen and the dialog border above the rest of the page
                // while the import runs; both go back to 0 when it completes.
                Panel.SetZIndex(screen, 99);

                inlineBorder.Visibility = System.Windows.Visibility.Visible;
                Panel.SetZIndex(inlineBorder, 99);
                animationBounceIn.Begin(inlineBorder);


                timerDLwait.Interval = TimeSpan.FromMilliseconds(250);
                timerDLwait.Tick += new EventHandler(delegate(object s1, EventArgs a1)
                {
                    // Steps of 2 every 250 ms: 0, 2, ..., 98, 100, then back to 2 because 100 is
                    // at least 99, one cycle about every 12.5 seconds.
                    progressBarDLwait.Value  = progressBarDLwait.Value >= 99 ? 2 : progressBarDLwait.Value + 2;
                });
                timerDLwait.Start();
                return;
            }
            catch (Exception ex)
            {
                string callingMethod = this.Name + "." + MethodBase.GetCurrentMethod().Name;
                CDELogging.CDELOG_WriteLogEntry(callingMethod, ex);
                ErrorDetails.Show(callingMethod + "\n" + ex);
            }
        }


        /// <summary>
        /// Runs on a worker thread. It extracts the package, writes the database records in a fixed
        /// order (product, curriculum, each activity with its modules) and then hands the portal
        /// refresh and any prompts to the UI thread.
        /// </summary>
        private void importSCORMCourse(string scormCourseFullPath)
        {
            try
            {
                // A new uppercase GUID names the package folder and is also used as the product
                // key and as the prefix of each module URL.
                string packageguid = Guid.NewGuid().ToString().ToUpper();
                string packagepath = PathHelper.GetPathByKey("content") + @"\user\" + packageguid;

                if (!Directory.Exists(packagepath))
                    Directory.CreateDirectory(packagepath);

                using (Ionic.Utils.Zip.ZipFile zip = Ionic.Utils.Zip.ZipFile.Read(scormCourseFullPath))
                {
                    // Every entry is checked before any file is written, so a package with even
                    // one entry that would land outside packagepath extracts nothing.
                    foreach (string entryName in zip.EntryFilenames)
                    {
                        if (!isInsideFolder(packagepath, entryName))
                            throw new InvalidDataException("Course package entry '" + entryName + "' points outside of the package folder.");
                    }

                    // true overwrites existing files; the folder is new, so only duplicate entries
                    // within the zip can overwrite.
                    zip.ExtractAll(packagepath, true);
                }

                // The product record must exist first, because every module record below refers to
                // productID.
                int productID = DataMgrSqliteCTV.Instance.DDM_SetProduct(packageguid,
                    ScormCourse.Name,
                    ScormCourse.Description,
                    packagepath,
                    "scorm",
                    "Standard", 0, 1, "");
                
                if (productID >= 0)
                {

                    // A negative curriculumID skips the activities, modules and user assignment,
                    // but the portal is still refreshed below.
                    int curriculumID = DataMgrSqliteCTV.Instance.DDM_SetCurriculum(ScormCourse.Name, "scorm_import", Guid.NewGuid().ToString().ToUpper(), 1);

                    if (curriculumID >= 0)
                    {
                        int curIndex = 1;
                        foreach (TrainingPlanItem activity in ScormCourse.SubItems)
                        {
                            // Each activity gets its name as both name and description and a fresh
                            // GUID.
                            int activityID = DataMgrSqliteCTV.Instance.DDM_SetActivity(activity.Name, activity.Name, Guid.NewGuid().ToString().ToUpper());

                            if (activityID >= 0)
                            {

                                // curIndex increases only for activities saved successfully, so
                                // positions stay 1, 2, 3 with no gaps when one fails.
                                DataMgrSqliteCTV.Instance.DDM_AddCurriculumActivities(curriculumID, activityID, curIndex++, 1);

                                // Module positions restart at 1 within each activity.
                                int actIndex = 1;
                                foreach (TrainingPlanItem m in activity.SubItems)
                                {
                                    string moduleURL = packageguid + "/" + m.URL; /* set module to the correct guid packge */
                                    // Module description is whatever Description holds, the
                                    // manifest title unless the edit popup changed it; Duration is
                                    // the value typed in the row.
                                    int module_id = DataMgrSqliteCTV.Instance.DDM_SetModule(m.Name, m.Description, moduleURL, m.Duration, 1, Login.UserIdLoggedIn, productID, Guid.NewGuid().ToString().ToUpper());

                                    if (module_id >= 0)
                                    {
                                        DataMgrSqliteCTV.Instance.DDM_AddActivityModules(activityID, module_id, actIndex++, 1);
                                        DataMgrSqliteCTV.Instance.DDM_SetModuleDimensions(module_id, m.Width.ToString(), m.Height.ToString());

                                        foreach (XElement xmod in m.Element.Elements())
                                        {
                                            // Matches child elements whose namespace URI contains
                                            // "adlcp" in any case; each is stored under group
                                            // "ADLCP" with its local name and text value.
                                            if (xmod.Name.Namespace.ToString().ToUpper().Contains("ADLCP"))
                                            {
                                                DataMgrSqliteCTV.Instance.DDM_AddModuleProperty(module_id, "ADLCP", xmod.Name.LocalName, xmod.Value);                                          
                                            }
                                        }
                                    }

                                }
                            }

                        }

                        // Reached only when the curriculum record was created.
                        assignUsersCurriculum(curriculumID);
                    }
                }
                else
                {
                    throw new DataException("Unable to add Product to database.");
                }

                // Checked on the worker thread before dispatching, so the UI delegate only reads
                // the result.
                bool isAdmin = WindowsUserHelper.isWindowsUserAdmin();

                // Invoke blocks the worker until the UI thread has run this refresh; the
                // completion callback runs only after that.
                this.Dispatcher.Invoke(new MethodInvoker(delegate
                {
                    ContentManagerFactory.Instance.ReInitialize();
                    WebFactory.Instance.CassiniRestart();
                    Portal.thisPortal.RestartTrainingViewer();

                    // The preview is cleared and the import button disabled, so the same loaded
                    // course cannot be imported twice from this screen.
                    listboxLessonPlan.Items.Clear();
                    buttonImportCourse.IsEnabled = false;
                    Portal.thisPortal.RefreshLessonPlan(true);

                    // Only users without Windows administrator rights are offered the restart
                    // prompt.
                    if (!isAdmin)
                    {
                        MessageBoxResult box = MessageBoxEX.Show("Due to permission restrictions in Windows you may get scripting errors when trying to view training unless the Training Viewer is restarted.\n\nIt is highly recommended that you exit the application and start it up again.  Would you like to exit now?", "Restart Application?", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                        if (box == MessageBoxResult.Yes)
                        {
                            Portal.thisPortal.ExitApplication();
                            System.Windows.Application.Current.Shutdown();
                        }
                    }

                }));
            }
            catch (Exception ex)
            {
                // Logging and the error window run on the UI thread because ErrorDetails shows a
                // window, which the worker thread cannot do.
                this.Dispatcher.Invoke(new MethodInvoker(delegate
                {
                    string callingMethod = this.Name + ".importSCORMCourse";
                    CDELogging.CDELOG_WriteLogEntry(callingMethod, ex);
                    ErrorDetails.Show(callingMethod + "\n" + ex);
                }));
            }
        }

        /// <summary>
        /// Resolves the entry against the folder and accepts it only when the full path starts with
        /// the folder's full path plus one separator. Example: base C:\c\G rejects "..\x.txt"
        /// (C:\c\x.txt) and an entry resolving to C:\c\G2\a, which the trailing separator keeps
        /// from matching C:\c\G. A rooted entry name replaces the base in Combine and is rejected
        /// unless it lies under the folder.
        /// </summary>
        private static bool isInsideFolder(string baseFolder, string entryName)
        {
            string basePath = System.IO.Path.GetFullPath(baseFolder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseFolder, entryName));
            // Case is ignored, matching how Windows compares paths.
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gives the new curriculum to every user returned by DDM_FetchUsers.
        /// </summary>
        private void assignUsersCurriculum(int curriculumID)
        {
            Galtalio.Desktop.Data.dsUsers ds = new Galtalio.Desktop.Data.dsUsers();
            DataMgrSqliteCTV.Instance.DDM_FetchUsers(ds);

            // An empty filter selects all rows, sorted by FullName, so users are assigned in name
            // order.
            foreach (DataRow dr in ds.vwUsers.Select("", "FullName ASC"))
            {
                Galtalio.Desktop.Data.dsUsers.vwUsersRow r = (Galtalio.Desktop.Data.dsUsers.vwUsersRow)dr;
                DataMgrSqliteCTV.Instance.DDM_SetUserCurriculum(r.UserID, curriculumID, 1, false);
            }
        }
    }
}
