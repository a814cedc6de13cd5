/*
 * Finds the licensing interface of a product, either directly by product UID or through one of its
 * module UIDs. It keeps its own table of module-to-product pairs built from the managers in
 * ContentFactory. The factory must therefore be filled before refreshModules runs, and the table
 * does not follow later changes.
 */
using System;
using Galtalio.Services.Content.Providable;
using Galtalio.Services.Content.Service.Data;

namespace Galtalio.Services.Content.Service
{
	public class ContentLicensor
	{
		DataSetProduct.ModuleLookupDataTable productModules = new DataSetProduct.ModuleLookupDataTable();

		/// <summary>
		/// With refresh false the table stays empty, and every module lookup throws until
		/// refreshModules is called.
		/// </summary>
		public ContentLicensor(bool refresh)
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
						productModules.Rows.Add(new object [] {moduleUid,prodMgr.UID});
					}
				}
			}
		}

		public ILicensable LicensingByProduct(string ProductUID)
		{
			ILicensable prod = ContentFactory.Instance.GetLicense(ProductUID);
			if (prod == null)
				throw new ContentServiceException("ContentLicensor.GetModuleDBConnection(): Null ContentProvider for ProductUID");
			return prod;
		}
		public ILicensable LicensingByModules(string ModuleUID)
		{
			// Single quotes are doubled for the filter syntax, so "a'b" becomes ModuleUID =
			// 'a''b', and a null UID is searched as an empty string.
			System.Data.DataRow[] rows = productModules.Select("ModuleUID = '" + (ModuleUID ?? string.Empty).Replace("'", "''") + "'");
			// No match and more than one match both throw.
			if (rows.Length != 1)
				throw new ContentServiceException("ContentLicensor.GetModuleDBConnection(): ModuleUID doesn't exist in managed content");

			DataSetProduct.ModuleLookupRow module = (DataSetProduct.ModuleLookupRow)rows[0];
			ILicensable prod = ContentFactory.Instance.GetLicense(module.ProductUID);
			if (prod == null)
				throw new ContentServiceException("ContentLicensor.GetModuleDBConnection(): Null ContentProvider for ModuleUID");

			return prod;
		}
	}
}
