/*
 * A WPF control that shows three sections in one ListBox: training database actions, installed
 * components read from Manifest.xml, and update or content transfer jobs. It also backs up and
 * replaces the SQLite training database. fillUpdatesList rebuilds the whole list after
 * resetUpdates empties it. A two-second dispatcher timer then calls processUpdates, which runs the
 * transfer manager, copies each job's state into its row, drops rows whose jobs are gone and
 * appends rows for new jobs. The installedComponents map decides whether a row's Install button is
 * enabled, and currentUpdateJobs keeps any job from getting a second row. The update check runs
 * as: popup opens, bounce-in animation, SelectUpdates check, CloseMe, bounce-out, popup closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Windows.Media.Animation;
using System.Windows.Threading;

using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

using Galtalio.Desktop.Utils;

using EvroRo.PackageTransfer;

using Galtalio.Services.Update.Shared;

using Ionic.Utils.Zip; // used for training database backup and restore

namespace EvroRo
{
	/// <summary>
	/// Interaction logic for CheckForUpdates.xaml
	/// </summary>
	public partial class CheckForUpdates : UserControl, IDisposable
	{
		#region DataMembers

		/// <summary>
		/// Created when the popup opens and disposed and nulled when it closes; the null check
		/// keeps a repeated Opened from stacking a second blur.
		/// </summary>
		Utils.BlurThis blurMe;

		/// <summary>
		/// Only the command binding sets this to true, and nothing in this class sets it back, so
		/// every later rebuild includes the Import Database row.
		/// </summary>
		bool allowDBImport = false;

		Storyboard animationBounceIn;
		Storyboard animationBounceOut;

		/// <summary>
		/// Runs every two seconds at Background priority on this control's dispatcher; tmr_Callback
		/// stops it while the control is not loaded.
		/// </summary>
		public DispatcherTimer timer;

		SelectUpdates selectUpdates = new SelectUpdates();
		/// <summary>
		/// Maps component UID to the version string from Manifest.xml. Dependency checks compare
		/// versions as exact strings, so "2.1" and "2.1.0" count as a mismatch.
		/// </summary>
		IDictionary<Guid, string> installedComponents = new Dictionary<Guid, string>();
		/// <summary>
		/// Keyed by PackageUID; processUpdates consults it so a job already listed is not added
		/// again, and removes entries whose jobs have disappeared.
		/// </summary>
		IDictionary<Guid, ITransferJob> currentUpdateJobs = new Dictionary<Guid, ITransferJob>();
		IDictionary<Guid, ITransferJob> currentContentJobs = new Dictionary<Guid, ITransferJob>();

		/// <summary>
		/// The three action buttons are created once and moved into each rebuilt row, so their
		/// Click handlers are attached only once. popupSelectUpdates_Closed can reach
		/// btnCheckUpdates through this field to re-enable it.
		/// </summary>
		Button btnCheckUpdates = null;

		Button btnBackupDB = null;
		Button btnImportDB = null;
		#endregion


		#region Constructors

		public CheckForUpdates()
		{
			this.InitializeComponent();

			// SelectUpdates lives in gridPopup for the control's whole life. Its CloseMe starts
			// the bounce-out rather than closing the popup, so the animation plays before IsOpen
			// turns false.
			selectUpdates.CloseMe += new EventHandler(selectUpdates_CloseMe);
			gridPopup.Children.Add(selectUpdates);

			popupSelectUpdates.Opened += new EventHandler(popupSelectUpdates_Opened);
			popupSelectUpdates.Closed += new EventHandler(popupSelectUpdates_Closed);

			this.Loaded += new RoutedEventHandler(checkForUpdates_Loaded);

			// The timer is enabled at construction, so it can tick before Loaded; tmr_Callback
			// then sees IsLoaded false and stops it until Loaded restarts it.
			timer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Background, tmr_Callback, this.Dispatcher);
			timer.IsEnabled = true;

			// The update check starts only when the bounce-in completes, so the server is
			// contacted after the popup has fully expanded.
			animationBounceIn = Utils.AnimationHelper.CreateExpandIn();
			animationBounceIn.Completed += new EventHandler(animationBounceIn_Completed);

			animationBounceOut = Utils.AnimationHelper.CreateExpandOut();
			animationBounceOut.Completed += new EventHandler(animationBounceOut_Completed);

		}

		#endregion


		#region IDisposable

		public void Dispose()
		{
			// Closes the popup, clears both tracking dictionaries and disposes the component and
			// update row controls.
			resetUpdates();
		}
		#endregion

		#region Animation Completed handlers


		void animationBounceIn_Completed(object sender, EventArgs e)
		{
			selectUpdates.PerformUpdatesCheck();
		}

		void animationBounceOut_Completed(object sender, EventArgs e)
		{
			popupSelectUpdates.IsOpen = false;
		}

		#endregion

		#region UI Event Handlers

		/// <summary>
		/// Rebuilding on every Loaded means returning to this page re-reads the manifest and
		/// current jobs before the timer resumes polling.
		/// </summary>
		private void checkForUpdates_Loaded(object sender, RoutedEventArgs e)
		{
			fillUpdatesList();
			timer.Start();
		}

		#region popupSelectUpdates
		private void popupSelectUpdates_Opened(object sender, EventArgs e)
		{
			animationBounceIn.Begin(gridPopup);

			if (blurMe == null)
			{
				blurMe = new Utils.BlurThis(this, 500.0);
			}

		}

		private void popupSelectUpdates_Closed(object sender, EventArgs e)
		{
			if (blurMe != null)
				blurMe.Dispose();

			blurMe = null;

			// Pairs with btnCheckUpdates_Click, which disables the button, so only one update
			// check popup can be open at a time.
			btnCheckUpdates.IsEnabled = true;
		}
		#endregion

		void selectUpdates_CloseMe(object sender, EventArgs e)
		{
			animationBounceOut.Begin(gridPopup);
		}

		#region btnCheckUpdates

		/// <summary>
		/// Puts SelectUpdates into a waiting state with OK and Cancel disabled, sizes the popup to
		/// this control's rendered size and opens it. The Opened handler then starts the bounce-in,
		/// whose completion runs the check.
		/// </summary>
		private void btnCheckUpdates_Click(object sender, RoutedEventArgs e)
		{
			Button btn = e.Source as Button;

			btn.IsEnabled = false;

			selectUpdates.spStatus.Visibility = Visibility.Visible;
			selectUpdates.btnCancel.IsEnabled = false;
			selectUpdates.btnOk.IsEnabled = false;
			selectUpdates.lblStatus.Content = "Please Wait.. Contacting Update Server";
			
			popupSelectUpdates.Width = this.RenderSize.Width;
			popupSelectUpdates.Height = this.RenderSize.Height;
			popupSelectUpdates.IsOpen = true;
		}

		#endregion
		/// <summary>
		/// Looks for the installer under Updates beside the executing assembly and does nothing if
		/// it is absent. Every UpdateRow is marked locked before the installer process starts, and
		/// the handler does not wait for that process.
		/// </summary>
		private void updates_btnInstall_Click(object sender, RoutedEventArgs e)
		{
			string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), @"Updates\CTVUpdateInstaller.exe");

			if (File.Exists(path))
			{
				foreach (ListBoxItem lbi in ComponentItems)
				{
					Border b = lbi.Content as Border;

					if (b != null)
					{
						UpdateRow row = b.Child as UpdateRow;
						if (row != null)
						{
							row.IsLocked = true;
						}
					}

				}

				ProcessStartInfo startInfo = new ProcessStartInfo(path);
				Process.Start(startInfo);
			}
		}

		/// <summary>
		/// Walks up from the button through Grid and Border to reach the UpdateRow, which matches
		/// the layout UpdateRow and createUpdateTransferJobItem build. The button is disabled first
		/// and this handler never re-enables it.
		/// </summary>
		private void updates_btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Button btn = e.Source as Button;

			btn.IsEnabled = false;

			UpdateRow row = ((((btn.Parent as Grid).Parent as Border).Parent) as UpdateRow);

			if (row != null)
			{
				// When to cancel or delete a job
				switch (row.JobState)
				{
					// Jobs still fetching a manifest, waiting, receiving or retrying are left
					// untouched; only paused, ready, failed or completed jobs are removed.
					case EJobState.ReceivingManifest:
					case EJobState.Waiting:
						break;
					case EJobState.Receiving:
					case EJobState.Retrying:
						break;
					case EJobState.Paused:
					case EJobState.ReadyForDownload:
					case EJobState.Error:
					case EJobState.Completed:
						// Deletes the job from the transfer manager if it still exists, forgets it
						// locally, and removes the row's ListBoxItem, found as row, then Border,
						// then ListBoxItem.
						ITransferJob job = PackageTransferMgr.GetJob(row.PackageUID);
						if (job != null)
						{
							PackageTransferMgr.DeleteJob(job);
						}
						currentUpdateJobs.Remove(row.PackageUID);
						ListBoxItem item = ((row.Parent as Border).Parent as ListBoxItem);
						ComponentItems.Remove(item);
						break;
					default:
						break;
				}
			}
		}

		#endregion

		#region Timer Callback

		private void tmr_Callback(Object sender, EventArgs e)
		{
			// The timer stops itself once the control is unloaded, so no transfer processing runs
			// for a page that is not shown; the Loaded handler starts it again.
			if (this.IsLoaded)
			{
				processUpdates();
			}
			else
			{
				timer.Stop();
			}
		}

		#endregion

		#region btnBackupDB
		/// <summary>
		/// Writes a zip holding the SQLite database file. The suggested file name embeds the
		/// culture's short date with slashes turned into dashes so it is a valid file name.
		/// </summary>
		private void btnBackupDB_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				System.Windows.Forms.SaveFileDialog saveDlg = new System.Windows.Forms.SaveFileDialog();
				saveDlg.DefaultExt = ".ctvb";
				saveDlg.Filter = "TrainingDB.ctvb|*.ctvb";
				saveDlg.FileName = "TrainingDB-" + System.DateTime.Now.ToShortDateString().Replace('/', '-') + ".ctvb";
				saveDlg.CheckPathExists = true;

				System.Windows.Forms.DialogResult rslt = saveDlg.ShowDialog();

				if (rslt == System.Windows.Forms.DialogResult.OK)
				{
					if (System.IO.File.Exists(saveDlg.FileName))
						System.IO.File.Delete(saveDlg.FileName);

					using (ZipFile zip = new ZipFile(saveDlg.FileName))
					{
						// The empty directory argument stores the database at the archive root
						// under its lower-cased file name.
						zip.AddFile(PathHelper.GetSqlitePath().ToLower(), "");
						zip.Save();
					}

					MessageBoxEX.Show("Successfully saved Training Database backup to:\n\n" + saveDlg.FileName, "Backup Complete", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
			catch (System.Exception ex)
			{
				// The error label is this control's Name plus the method name; it is logged and
				// then shown with the exception text.
				string errMsg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;

				CDELogging.CDELOG_WriteLogEntry(errMsg, ex);

				ErrorDetails.Show(errMsg + "\n" + ex);
			}
		}
		#endregion

		#region btnImportDB
		/// <summary>
		/// Asks twice before replacing the database. It first zips the current database to a dated
		/// .ctvb file next to it. It then extracts trainingsite.sqlite from the chosen archive over
		/// the live file and restarts the viewer.
		/// </summary>
		private void btnImportDB_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				MessageBoxResult rslt = MessageBoxEX.Show("This functionality is not fully supported, and can have unexpected results. For best results use the most recent backup since any content has been download or imported. \n\nAre you sure you want to proceed?"
					, "Caution, Proceed with Import?"
					, MessageBoxButton.YesNo
					, MessageBoxImage.Hand);

				if (rslt == MessageBoxResult.Yes)
				{
					System.Windows.Forms.OpenFileDialog openDlg = new System.Windows.Forms.OpenFileDialog();
					openDlg.DefaultExt = ".ctvb";
					openDlg.Filter = "TrainingDB.ctvb (*.ctvb)|*.ctvb";
					openDlg.CheckFileExists = true;
					openDlg.Multiselect = false;

					System.Windows.Forms.DialogResult openResult = openDlg.ShowDialog();

					if (openResult == System.Windows.Forms.DialogResult.OK)
					{
						MessageBoxResult confirmResult = MessageBoxEX.Show("The database will be replaced and the Training Viewer will be closed automatically. When you start the Training Viewer up again it will be using the imported training database. \n\nDo you still want to proceed?"
							, "Proceed with Import?"
							, MessageBoxButton.YesNo
							, MessageBoxImage.Question);

						if (confirmResult == MessageBoxResult.Yes)
						{
							// This safety copy sits beside the live database, named by appending
							// the date and .ctvb to its full path, and replaces any copy already
							// made that day.
							string exportPath = PathHelper.GetSqlitePath() + System.DateTime.Now.ToShortDateString().Replace('/', '-') + ".ctvb";

							if (System.IO.File.Exists(exportPath))
								System.IO.File.Delete(exportPath);

							using (ZipFile zip = new ZipFile(exportPath))
							{
								zip.AddFile(PathHelper.GetSqlitePath().ToLower(), "");
								zip.Save();
							}

							using (System.IO.Stream backup = openDlg.OpenFile())
							using (ZipFile zip = ZipFile.Read(backup))
							{
								// Only an entry named trainingsite.sqlite at the archive root is
								// extracted, overwriting the existing file. A backup made here has
								// that entry name only when the database file itself has that
								// name.
								zip.Extract("trainingsite.sqlite", System.IO.Path.GetDirectoryName(PathHelper.GetSqlitePath()), true);
							}

							// The new viewer instance is started before this application shuts
							// down, so it opens the replaced database.
							Portal.thisPortal.RestartTrainingViewer();

							Application.Current.Shutdown();
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				string errMsg = this.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;

				CDELogging.CDELOG_WriteLogEntry(errMsg, ex);

				ErrorDetails.Show(errMsg + "\n" + ex);
			}
		}
		#endregion

		/// <summary>
		/// Shows the Import Database row by setting the flag and rebuilding the whole list.
		/// </summary>
		private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			allowDBImport = true;
			fillUpdatesList();
		}

		private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}


		#region Properties

		/// <summary>
		/// Rows built here are ListBoxItem, then Border, then a row control or Grid. Section
		/// headers sit directly as ListBoxItem content, which is why the loops test for a Border
		/// first.
		/// </summary>
		public ItemCollection ComponentItems
		{
			get { return lstComponents.Items; }
		}

		ITransferManager PackageTransferMgr
		{
			get { return Portal.thisPortal.PackageTransferMgr; }
		}

		#endregion


		/// <summary>
		/// Each Border is detached from its ListBoxItem before its row is disposed. Button rows are
		/// Grids and are not disposed, so the shared buttons stay inside their old Grid until the
		/// create methods remove them.
		/// </summary>
		private void resetUpdates()
		{
			popupSelectUpdates.IsOpen = false;

			currentUpdateJobs.Clear();
			installedComponents.Clear();

			foreach (ListBoxItem lbi in ComponentItems)
			{
				Border b = lbi.Content as Border;
				if (b != null)
				{
					lbi.Content = null;

					if (b.Child is ComponentRow)
					{
						(b.Child as ComponentRow).Dispose();
					}
					else if (b.Child is UpdateRow)
					{
						(b.Child as UpdateRow).Dispose();
					}

				}
			}

			ComponentItems.Clear();
		}

		/// <summary>
		/// Process runs first so the job states copied below are current. Items to remove are
		/// collected and removed only after the loop, because changing ComponentItems during its
		/// foreach would throw. Rows for new jobs are appended after the existing rows are
		/// refreshed.
		/// </summary>
		public void processUpdates()
		{
			PackageTransferMgr.Process();


			{
				IList<ListBoxItem> itemsToRemove = new List<ListBoxItem>();

				foreach (ListBoxItem lbi in ComponentItems)
				{
					Border b = lbi.Content as Border;
					
					
					if (b != null)
					{
						UpdateRow row = b.Child as UpdateRow;
						
						if (row != null)
						{
							ITransferJob job = PackageTransferMgr.GetJob(row.PackageUID);
							if (job != null)
							{
								row.JobState = job.State;
								row.JobProgress = job.Progress;
								row.JobError = job.ErrorText;

								row.UpdateState();

								// check if dependencies met since they could have changed in the middle of things
								if (row.JobState == EJobState.ReadyForDownload)
								{
									// Repeats the check from createUpdateTransferJobItem, but only
									// while the job is ReadyForDownload. The check can disable
									// Install here and never re-enables it.
									foreach (ComponentDependency dep in row.Dependencies.Dependencies)
									{
										if (installedComponents.ContainsKey(dep.UID))
										{
											string version = installedComponents[dep.UID];

											if (version == dep.Version)
											{
												//Match
												continue;
											}
										}

										// Mismatch
										row.btnInstall.IsEnabled = false;
										break;
									}
								}
							}
							else
							{
								currentUpdateJobs.Remove(row.PackageUID);
								itemsToRemove.Add(lbi);
							}


						}
					}
				}

				// Only Update, UserContent and SharedContent packages get rows, the same filter
				// fillUpdatesList uses.
				foreach (ITransferJob job in PackageTransferMgr.GetJobs(true))
				{
					if (job.PackageType == EPackageType.Update || job.PackageType == EPackageType.UserContent || job.PackageType == EPackageType.SharedContent)
					{
						if (!currentUpdateJobs.ContainsKey(job.PackageUID))
						{
							currentUpdateJobs.Add(job.PackageUID, job);

							ListBoxItem lbi = createUpdateTransferJobItem(job);

							ComponentItems.Add(lbi);
						}
					}
				}


				foreach (ListBoxItem lbi in itemsToRemove)
				{
					ComponentItems.Remove(lbi);
				}
			}
		}


		/// <summary>
		/// Builds sections in a fixed order: database header, backup row, optional import row,
		/// installed-components header and manifest rows, updates header, check row, job rows.
		/// Installed components are read before any job row is built, so each dependency check sees
		/// the freshly filled installedComponents.
		/// </summary>
		public void fillUpdatesList()
		{
			resetUpdates();


			#region Database

			ListBoxItem item = new ListBoxItem();

			UpdatesHeaderRow secHdr = new UpdatesHeaderRow();
			secHdr.lblHeader.Content = "Training Database";
			secHdr.imageIcon.Source = (this.FindResource("imageBackup") as Image).Source;

			item.Content = secHdr;
			item.Style = (this.FindResource("ListBoxItemLicense") as Style);
			item.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
			item.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

			ComponentItems.Add(item);

			item = createBackupDBListBoxItem();
			ComponentItems.Add(item);

			if (allowDBImport)
			{
				item = createImportDBListBoxItem();
				ComponentItems.Add(item);
			}
			#endregion

			#region InstalledComponents

			item = new ListBoxItem();
			item.Content = new InstalledComponentsHeaderRow();
			item.Style = (this.FindResource("ListBoxItemLicense") as Style);
			item.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
			item.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

			ComponentItems.Add(item);

			XElement doc = XElement.Load(System.IO.Path.Combine(Portal.thisPortal.InstallPath, @"Manifest.xml"));

			IEnumerator<XElement> iter = doc.Element("Components").Elements("Component").GetEnumerator();
			while (iter.MoveNext())
			{
				XElement node = iter.Current;
				XElement license = node.Element("LicenseInfo").Element("Status");

				string name = node.Element("Name").Value;
				Guid uid = new Guid(node.Element("UID").Value);
				string version = node.Element("Version").Value;

				// Components whose Version is the literal "Install" are skipped. A component is
				// listed and recorded only when its license Status is absent, "Standard" or
				// "Trial".
				if (version != "Install")
				{
					if (license == null || license.Value == "Standard" || license.Value == "Trial")
					{
						ComponentRow thisRow = new ComponentRow(name, version);
						thisRow.Initialize();

						ComponentItems.Add(createUpdatesListBoxItem(thisRow));
						// Dictionary.Add throws if the manifest lists the same UID twice among the
						// accepted components.
						installedComponents.Add(uid, version);
					}
				}
			}
	
			#endregion

			#region Updates

			item = new ListBoxItem();
			item.Content = new UpdatesHeaderRow();
			item.Style = (this.FindResource("ListBoxItemLicense") as Style);
			item.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
			item.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

			ComponentItems.Add(item);

			item = createCheckUpdateListBoxItem();
			ComponentItems.Add(item);


			// Need to fill list with active ITransferJobs.
			foreach (ITransferJob job in PackageTransferMgr.GetJobs(true))
			{
				if (job.PackageType == EPackageType.Update || job.PackageType == EPackageType.UserContent || job.PackageType == EPackageType.SharedContent)
				{
					ListBoxItem lbi = createUpdateTransferJobItem(job);
					ComponentItems.Add(lbi);
					// The dictionary was just cleared by resetUpdates; a PackageUID returned twice
					// by GetJobs would make Add throw here.
					currentUpdateJobs.Add(job.PackageUID, job);
				}
			}
			#endregion
		}


		/// <summary>
		/// Wraps a job in an UpdateRow inside a styled Border and wires its Cancel and Install
		/// buttons to this control. Install is turned off at the first dependency that is missing
		/// or has a different version. For example, a dependency needing version "2.0" is satisfied
		/// only if installedComponents maps that UID to exactly "2.0". With no dependencies the
		/// loop never runs.
		/// </summary>
		private ListBoxItem createUpdateTransferJobItem(ITransferJob job)
		{
			ComponentDependencies deps = ComponentDependencies.FromXml(job.Metadata);
			UpdateRow thisRow = new UpdateRow(job.PackageUID, job.PackageType, job.Name, job.State, job.Progress, deps);

			thisRow.Initialize();

			foreach (ComponentDependency dep in deps.Dependencies)
			{
				if (installedComponents.ContainsKey(dep.UID))
				{
					string version = installedComponents[dep.UID];

					if (version == dep.Version)
					{
						//Match
						continue;
					}
				}

				// Mismatch
				thisRow.btnInstall.IsEnabled = false;
				break;
			}

			thisRow.btnCancel.Click += new RoutedEventHandler(updates_btnCancel_Click);
			thisRow.btnInstall.Click += new RoutedEventHandler(updates_btnInstall_Click);

			Border b = new Border();
			b.Style = (this.FindResource("BorderRoundBlackAni") as Style);
			b.Margin = new Thickness(1.0, 1.0, 1.0, 1.0);
			b.Child = thisRow;

			ListBoxItem lbi = new ListBoxItem();
			lbi.Content = b;
			lbi.Style = (this.FindResource("ListBoxItemLicense") as Style);
			lbi.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
			lbi.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

			return lbi;
		}

		/// <summary>
		/// Shared wrapper that gives any element the rounded border, margin and stretching
		/// ListBoxItem used by the component and action rows.
		/// </summary>
		private ListBoxItem createUpdatesListBoxItem(UIElement element)
		{
			Border b = new Border();
			b.Style = (this.FindResource("BorderRoundBlackAni") as Style);
			b.Margin = new Thickness(1.0, 1.0, 1.0, 1.0);
			b.Child = element;


			ListBoxItem lbi = new ListBoxItem();
			lbi.Content = b;
			lbi.Style = (this.FindResource("ListBoxItemLicense") as Style);
			lbi.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
			lbi.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;

			return lbi;
		}

		/// <summary>
		/// A WPF element can have only one parent, so on rebuilds the existing button is removed
		/// from the Grid of the previous row before joining the new one. The cast assumes that
		/// parent is a Grid built by this method.
		/// </summary>
		private ListBoxItem createCheckUpdateListBoxItem()
		{
			if (btnCheckUpdates == null)
			{
				btnCheckUpdates = new Button();
				btnCheckUpdates.Style = (this.FindResource("ButtonGreen") as Style);
				btnCheckUpdates.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				btnCheckUpdates.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				btnCheckUpdates.Width = 110;
				btnCheckUpdates.Height = 31;
				btnCheckUpdates.Content = "Check for Updates";
				btnCheckUpdates.Click += new RoutedEventHandler(btnCheckUpdates_Click);
			}
			else
			{
				var parent = (Grid)btnCheckUpdates.Parent;
				parent.Children.Remove(btnCheckUpdates);
			}

			TextBlock lblUpdate = new TextBlock();
			lblUpdate.Text = "Start check for updates process";
			lblUpdate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			lblUpdate.VerticalAlignment = System.Windows.VerticalAlignment.Center;

			Grid rowGrid = new Grid();
			rowGrid.Margin = new Thickness(15, 0, 15, 0);
			rowGrid.Height = 40;

			rowGrid.Children.Add(lblUpdate);
			rowGrid.Children.Add(btnCheckUpdates);

			return createUpdatesListBoxItem(rowGrid);
		}

		/// <summary>
		/// Same single-parent reuse as createCheckUpdateListBoxItem, for the backup button.
		/// </summary>
		private ListBoxItem createBackupDBListBoxItem()
		{
			if (btnBackupDB == null)
			{
				btnBackupDB = new Button();
				btnBackupDB.Style = (this.FindResource("ButtonGreen") as Style);
				btnBackupDB.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				btnBackupDB.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				btnBackupDB.Width = 110;
				btnBackupDB.Height = 31;
				btnBackupDB.Content = "Backup Database";
				btnBackupDB.Click += new RoutedEventHandler(btnBackupDB_Click);
			}
			else
			{
				var parent = (Grid)btnBackupDB.Parent;
				parent.Children.Remove(btnBackupDB);
			}

			TextBlock lblDb = new TextBlock();
			lblDb.Text = "Backup Training Database to another location";
			lblDb.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			lblDb.VerticalAlignment = System.Windows.VerticalAlignment.Center;

			Grid rowGrid = new Grid();
			rowGrid.Margin = new Thickness(15, 0, 15, 0);
			rowGrid.Height = 40;

			rowGrid.Children.Add(lblDb);
			rowGrid.Children.Add(btnBackupDB);

			return createUpdatesListBoxItem(rowGrid);
		}

		/// <summary>
		/// Same reuse pattern for the import button, which is only built once allowDBImport is
		/// true.
		/// </summary>
		private ListBoxItem createImportDBListBoxItem()
		{
			if (btnImportDB == null)
			{
				btnImportDB = new Button();
				btnImportDB.Style = (this.FindResource("ButtonGreen") as Style);
				btnImportDB.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				btnImportDB.VerticalAlignment = System.Windows.VerticalAlignment.Center;
				btnImportDB.Width = 110;
				btnImportDB.Height = 31;
				btnImportDB.Content = "Import Database";
				btnImportDB.Click += new RoutedEventHandler(btnImportDB_Click);
			}
			else
			{
				var parent = (Grid)btnImportDB.Parent;
				parent.Children.Remove(btnImportDB);
			}

			TextBlock lblDb = new TextBlock();
			lblDb.Text = "Import Training Database from a backup";
			lblDb.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			lblDb.VerticalAlignment = System.Windows.VerticalAlignment.Center;

			Grid rowGrid = new Grid();
			rowGrid.Margin = new Thickness(15, 0, 15, 0);
			rowGrid.Height = 40;

			rowGrid.Children.Add(lblDb);
			rowGrid.Children.Add(btnImportDB);

			return createUpdatesListBoxItem(rowGrid);
		}
	}
}
