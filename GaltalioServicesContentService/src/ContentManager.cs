/*
 * Loads the content assemblies listed in a product table and instantiates each assembly's
 * ContentProduct class. It records load, license and install results back onto each row.
 * Initialize clears the ContentFactory registry, walks the rows through loadContentProviders and
 * prepareIContent, then creates or refreshes the ContentProvider and ContentLicensor. GetKey must
 * have a handler before Initialize runs, since it is invoked without a null check.
 */
using System;
using System.Data;
using System.Reflection;
using System.IO;

using Galtalio.Services.Content.Providable;
using Galtalio.Services.Content.Service.Data;

namespace Galtalio.Services.Content.Service {
	public class ContentManager {
                // signifies an event used to fetch the correct public key based on the content identifier
		public event GetKeyEvent GetKey;
                // Signifies an event used to get the connection to the user database. If this is not
                // implemented some content providers may not be able to function properly.
		public event GetUserDBEvent GetUserDB;

		private DataSetProduct.ProductDataTable contentProducts;

		private ContentProvider contentProvider;
		public ContentProvider ProductContentProvider {
			get { return contentProvider; }
		}

		private ContentLicensor contentLicensor;
		public ContentLicensor ProductContentLicensor {
			get { return contentLicensor; }
		}

		public delegate byte[] GetKeyEvent(string identifier);
		public delegate IDbConnection GetUserDBEvent();

		public ContentManager() {}


		/// <summary>
		/// Initializes the ContentManager class.
		/// </summary>
		/// <param name="products">Products that have already been loaded from the database.</param>
		/// <returns>A ContentProvider class to the caller.</returns>
		public ContentProvider Initialize(DataSetProduct.ProductDataTable products) {
			// Drops managers registered by any earlier call, since every row is loaded again
			// below.
			ContentFactory.Instance.Clear();
			contentProducts = products;
			loadContentProviders();

			// Both objects are built on the first call only; later calls keep them and call
			// refreshModules after the factory has been refilled.
			if(contentProvider == null) {
				contentProvider = new ContentProvider(true);
			}
			else
				contentProvider.refreshModules();

			if(contentLicensor == null) {
				contentLicensor = new ContentLicensor(true);
			}
			else
				contentLicensor.refreshModules();

			return contentProvider;
		}

		private void loadContentProviders() {
			foreach(DataSetProduct.ProductRow pRow in contentProducts) {
				// Each row is reset to a Demo license, Disabled status and a one-space note, so a
				// row that fails keeps these defaults plus the note lines appended below.
				pRow.BeginEdit();

				try {
					pRow.License = ContentLicenseStatus.Demo.ToString();
					pRow.Status = Convert.ToInt32(ContentStatus.Disabled);
					pRow.Note = " ";
					
					if(File.Exists(pRow.Path)) {
						Assembly newAssembly = Assembly.LoadFrom(pRow.Path);

						if(newAssembly != null) {
							//loop through every type in assembly and search for ContentProduct classes
							Type[] types = newAssembly.GetTypes();

							for(int i = 0; i < types.Length; i++) {
								Type type = types[i];

								if(type.IsClass && type.FullName.EndsWith(".ContentProduct")) {
									if(prepareIContent(type, pRow)) {
										// A license status of 5 or more marks the row reportable
										// (1); lower values give 0.
										if((int)pRow.ContentLicenseStatus >= 5)
											pRow.Reportable = 1;
										else
											pRow.Reportable = 0;
										// The search stops at the first matching class that
										// prepares successfully.
										break;
									}
								}
							}
						}
						else
							pRow.Note += "\n->loadfrom failed";
					}
					else {
						// A missing file gives Error, while exceptions below give Disabled.
						pRow.Status = Convert.ToInt32(ContentStatus.Error);
					}
				}
				catch(Exception e) {
					pRow.Status = Convert.ToInt32(ContentStatus.Disabled);
					pRow.Note += "\n->Exception: " + e;
				}

				pRow.EndEdit();
			}
		}

		private bool prepareIContent(Type type, DataSetProduct.ProductRow pRow) {
			bool ret = false;
			// The cast throws if the type does not implement IContentManagable; the caller's catch
			// records it on the row.
			IContentManagable manager = (IContentManagable)Activator.CreateInstance(type);

			if(manager != null) {
				string identifier = manager.UID;
				byte[] key = GetKey(identifier);
				bool success = true;
				
				manager.Path = Path.GetDirectoryName(pRow.Path);

				if(manager.Initialize(key)) {
					pRow.License =  manager.CheckLicense().ToString();

					// A Version of "install" or "uninstall", in any case, runs only when GetUserDB
					// has a handler.
					if(GetUserDB != null && (pRow.Version.ToLower() == "install" || pRow.Version.ToLower() == "uninstall")) {
						IDbConnection userDb = GetUserDB();

						try {
							if(pRow.Version.ToLower() == "uninstall") {
								if(manager.Uninstall(userDb)) {
									pRow.Version = "uninstalled";
									pRow.Note += "\n->uninstalled";
									// After a successful uninstall the manager is not registered.
									success = false;
								}
							}
							else
								success = manager.Install(userDb);
						}
						finally {
							userDb.Close();
						}
						userDb = null;
					}

					if(success) {
						ContentFactory.Instance.AddManager(identifier, manager);
						pRow.Version = manager.Version;

						// A module count of zero or less leaves the registered manager's row
						// Disabled.
						if(manager.Modules <= 0)
							pRow.Status = Convert.ToInt32(ContentStatus.Disabled);
						else
							pRow.Status = Convert.ToInt32(ContentStatus.Enabled);

						ret = true;
					}
					else
						pRow.Note += "\n->unable to install";
				}
				else
					pRow.Note += "\n->bad key";
			}
			else
				pRow.Note += "\n->createinstance failed";

			return ret;
		}
	}
}
