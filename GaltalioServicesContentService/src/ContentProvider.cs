/*
 * Hands out a database connection for each module. It finds the owning product through a
 * module-to-product table built the same way as in ContentLicensor, then asks that product for the
 * connection and its type.
 */
using System;
using Galtalio.Services.Content.Providable;
using Galtalio.Services.Content.Service.Data;
using System.Data;

namespace Galtalio.Services.Content.Service
{
	public class ContentProvider
	{
		DataSetProduct.ModuleLookupDataTable productModules = new DataSetProduct.ModuleLookupDataTable();

		public ContentProvider(bool refresh)
		{
			if (refresh)
				this.refreshModules();
		}

		public void refreshModules()
		{
			productModules.Rows.Clear();
			foreach (var productUid in ContentFactory.Instance.GetUIDs())
			{
				IContentProvidable prodMgr = ContentFactory.Instance.GetProvider(productUid);
				if (prodMgr.Modules > 0)
				{
					foreach (string moduleUid in prodMgr.GetModuleUIDs())
					{
						productModules.Rows.Add(new object[] { moduleUid, prodMgr.UID });
					}
				}
			}
		}

		//loads and Calls the Sql connection defined in the appropriate Data module
		public IDbConnection GetModuleDBConnection(string ModuleUID, out Type type)
		{
			IDbConnection conn = null;
			// Quotes are escaped as in the licensor, and null is searched as an empty string; zero
			// or several matching rows both throw.
			System.Data.DataRow[] rows = productModules.Select("ModuleUID = '" + (ModuleUID ?? string.Empty).Replace("'", "''") + "'");
			if (rows.Length != 1)
				throw new ContentServiceException("ContentProvider.GetModuleDBConnection(): ModuleUID doesn't exist in managed content");

			DataSetProduct.ModuleLookupRow module = (DataSetProduct.ModuleLookupRow)rows[0];
			IContentProvidable prod = ContentFactory.Instance.GetProvider(module.ProductUID);
			if (prod == null)
				throw new ContentServiceException("ContentProvider.GetModuleDBConnection(): Null ContentProvider for ModuleUID");

			// The ModuleUID stored in the row is passed on, not the caller's string, and type is
			// set only when no earlier exception is thrown.
			conn = prod.GetDBConnection(module.ModuleUID);
			type = prod.DBType;
			prod = null;
			return conn;
		}
	}
}
