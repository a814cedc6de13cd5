/*
 * Lists available updates for the user to pick and queues transfer jobs for the chosen ones.
 * PerformUpdatesCheck clears the list and starts a BackgroundWorker. Its DoWork fetches the update
 * manifest and each component's dependencies, and stores either that data or an error message in
 * e.Result. RunWorkerCompleted then fills the list on the UI thread with one SelectUpdateRow per
 * component, an error line or a no-updates line. Unchecking a row unchecks the rows that depend on
 * it, and OK queues a job for each checked row before raising CloseMe, as Cancel does.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using EvroRo.Update.Client;
using Galtalio.Services.Update.Shared;
using System.ComponentModel;
using EvroRo.PackageTransfer;

namespace EvroRo
{
	/// <summary>
	/// Interaction logic for SelectUpdates.xaml
	/// </summary>
	public partial class SelectUpdates : UserControl
	{
		/// <summary>
		/// Carries the worker's outcome to the UI thread: either a manifest plus a dependencies map
		/// keyed by component UID, or an error text with IsErrorState set.
		/// </summary>
		private class CheckUpdatesWorkerResult
		{
			private IDictionary<Guid, ComponentDependencies> componentsDependenciesDict =
				new Dictionary<Guid, ComponentDependencies>();

			public bool IsErrorState
			{
				get;
				set;
			}

			public string ErrorText
			{
				get;
				set;
			}

			public IUpdateManifest Manifest
			{
				get;
				set;
			}


			public IDictionary<Guid, ComponentDependencies>
				ComponentsDependencies
			{
				get
				{
					return componentsDependenciesDict;
				}
				set
				{
					componentsDependenciesDict = value;
				}
			}

			public CheckUpdatesWorkerResult(IUpdateManifest manifest )
			{
				this.Manifest = manifest;
				this.IsErrorState = false;
				this.ErrorText = null;
			}

			public CheckUpdatesWorkerResult(string errorText)
			{
				this.Manifest = null;
				this.IsErrorState = true;
				this.ErrorText = errorText;
			}
		}

		BackgroundWorker bgWorker = new BackgroundWorker();
		
		public event EventHandler CloseMe;

		public SelectUpdates()
		{
			this.InitializeComponent();
			// Insert code required on object creation below this point.
			this.Loaded +=new RoutedEventHandler(SelectUpdates_Loaded);
			this.Unloaded +=new RoutedEventHandler(SelectUpdates_Unloaded);
			bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
			bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
		}

		void SelectUpdates_Unloaded(object sender, RoutedEventArgs e)
		{

		}

		void SelectUpdates_Loaded(object sender, RoutedEventArgs e)
		{
			
		}

		void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			CheckUpdatesWorkerResult workerResult = e.Result as CheckUpdatesWorkerResult;
			try
			{
				
				this.spStatus.Visibility = Visibility.Collapsed;
				// A null result leaves the list empty, and the finally block re-enables only
				// Cancel.
				if ( workerResult != null )
				{
					if (workerResult.IsErrorState)
					{
						ListBoxItem item = new ListBoxItem();
						item.Foreground = Brushes.White;
						item.Content = workerResult.ErrorText;
						this.lstUpdates.Items.Add(item);
					}
					else
					{
						if ( workerResult.Manifest.Components.Count > 0 )
						{
							this.btnOk.IsEnabled = true;
							
							foreach (UpdateComponent component in workerResult.Manifest.Components)
							{
								// Each manifest component has an entry here, because DoWork adds
								// one per component before it reports success.
								ComponentDependencies dependencies =
									workerResult.ComponentsDependencies[component.UID];
								SelectUpdateRow updateRow = new SelectUpdateRow( component, dependencies );
								
								updateRow.Initialize();
								
								updateRow.chkInstall.Unchecked += new RoutedEventHandler(chkInstall_Unchecked);
								// The row is stored in the checkbox Tag so chkInstall_Unchecked
								// can find it from the event sender.
								updateRow.chkInstall.Tag = updateRow;

								
								Border border = new Border();
								border.Style = (Style)this.FindResource("BorderRoundBlackAni2");
								border.Margin = new Thickness(1, 1, 1, 1);
								border.Child = updateRow;
								ListBoxItem item = new ListBoxItem();


								item.Content = border;
								item.Style = (Style)this.FindResource("ListBoxItemLicense");
								item.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
								item.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
								this.lstUpdates.Items.Add(item);
							}
						}
						else
						{
							this.btnOk.IsEnabled = false;

							ListBoxItem item = new ListBoxItem();
							item.Foreground = Brushes.White;
							item.Content = "No updates found.";
							item.FontSize = 14;
							item.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
							this.lstUpdates.Items.Add(item);
						}
					}
				}
			}
			finally
			{
				this.btnCancel.IsEnabled = true;
			}
		}

		/// <summary>
		/// Unchecks every other row that lists the unchecked component's exact UID and version as a
		/// dependency. Those rows raise Unchecked too, so the effect cascades: if B depends on A
		/// and C depends on B, unchecking A clears B and then C.
		/// </summary>
		private void chkInstall_Unchecked(object sender, RoutedEventArgs e)
		{
			SelectUpdateRow updatingRow = (SelectUpdateRow)((CheckBox)sender).Tag;

			foreach (ListBoxItem item in this.lstUpdates.Items)
			{
				
				SelectUpdateRow row = (SelectUpdateRow)
					((Border)item.Content).Child;

				if (row.Component.UID != updatingRow.Component.UID)
				{
					foreach (ComponentDependency dependency in row.ComponentDependencies.Dependencies)
					{
						if (dependency.UID == updatingRow.Component.UID &&
							dependency.Version == updatingRow.Component.Version)
						{
							row.chkInstall.IsChecked = false;
						}
					}
				}
			}
		}

		void bgWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			CheckUpdatesWorkerResult workerResult = null;
			try
			{
				// The update client's data manager is pointed at the local updates SQLite file
				// before the service is used.
				EvroRo.Update.Client.Data.DataMgr.Instance.SqlConnectionString = "data source=" + Galtalio.Desktop.Utils.PathHelper.GetUpdatesSqlitePath();
				IUpdateService updateService = new UpdateService();
				IUpdateManifest manifest = updateService.CheckForUpdates();
				workerResult = new CheckUpdatesWorkerResult(manifest);

				ComponentDependencies dependencies;

				foreach (UpdateComponent component in manifest.Components)
				{
					dependencies = updateService.GetComponentDependencies(
						component.UID,
						component.Version);

					// Add throws on a repeated UID, and the catch turns that, like any other
					// failure here, into an error result for the whole check.
					workerResult.ComponentsDependencies.Add(
						component.UID, dependencies );
				}

			}
			catch (Exception ex)
			{
				workerResult = new CheckUpdatesWorkerResult(ex.Message);
			}
			finally
			{
				// Assigning in finally hands RunWorkerCompleted whichever result was built.
				e.Result = workerResult;
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			
		}

		/// <summary>
		/// Clears the previous rows before starting the worker; RunWorkerAsync throws if a check is
		/// still running.
		/// </summary>
		public void PerformUpdatesCheck()
		{
			this.lstUpdates.Items.Clear();
			this.bgWorker.RunWorkerAsync();

		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			if ( this.lstUpdates.Items.Count > 0 )
			{
				ITransferManager transferMgr = Portal.thisPortal.PackageTransferMgr;

				foreach (ListBoxItem item in this.lstUpdates.Items)
				{
					SelectUpdateRow row = (SelectUpdateRow)
						((Border)item.Content).Child;

					UpdateComponent component = row.Component;
					
					// Only rows with exactly one resource are queued, since the job is built from
					// Resources[0].
					if (row.chkInstall.IsChecked.Value &&
						component.Resources.Count == 1)
					{
						// See if there is already a job for this particular update,
						// If so, do nothing...

						ITransferJob job = transferMgr.GetJobByProductUID(component.UID);

						// An existing job for the same product UID is left as it is, so pressing
						// OK again does not queue a duplicate.
						if (job == null)
						{
							
							EPackageType packageType = EPackageType.Unknown;
							// Type matching ignores case, so "content" maps to Content; any other
							// value stays Unknown.
							switch (component.Type.ToUpper())
							{
								case "APPLICATION" :
									packageType = EPackageType.Application;
									break;
								case "UPDATER":
									packageType = EPackageType.Updater;
									break;
								case "CONTENT":
									packageType = EPackageType.Content;
									break;
							}

							// For a component named Viewer at version 2.1, this yields "Viewer
							// (2.1)".
							string productName = String.Format("{0} ({1})",
								component.Name, component.Version);

							UpdateComponentResource resource = component.Resources[0];

							job = transferMgr.CreateJob(
								packageType,
								productName,
								resource.BaseUrl,
								resource.Filename,
								resource.LocalFilename );

							job.ProductUID = component.UID;
							// The dependencies travel with the job as XML metadata.
							job.Metadata = row.ComponentDependencies.ToXml();

							transferMgr.QueueJob(job);
						}

					}
				}
			}
			// CloseMe is raised whether or not anything was queued.
			this.CloseMe(this, EventArgs.Empty);
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.CloseMe(this, EventArgs.Empty);
		}
	}
}
