/*
 * Keeps one process-wide registry of content managers keyed by upper-cased UID, created lazily
 * behind a double-checked lock. Managers are added with AddManager and later fetched by that key
 * as a manager, provider or license view. Clear disposes and drops them all.
 */
using System;
using System.Collections.Generic;
using Galtalio.Services.Content.Providable;

namespace Galtalio.Services.Content.Service
{
	internal class ContentFactory
	{
		/// <summary>
		/// Keys are always stored upper-cased, so lookups ignore case.
		/// </summary>
		private Dictionary<string,IContentManagable> productManagers;

		//This class impliments the Singleton Pattern for the instance data
		#region Statics

		private static volatile ContentFactory _instance;
		private static object _syncRoot = new Object();

		public static ContentFactory Instance
		{
			/// <summary>
			/// Implimentation of the Singleton pattern
			/// </summary>
			get
			{
				if (_instance == null)
				{
					lock (_syncRoot)
					{
						// Checked again inside the lock because another thread may have created
						// the instance while this one waited.
						if (_instance == null)
						{
							_instance = new ContentFactory();
						}
					}
				}

				return _instance;
			}
		}

		#endregion

		private ContentFactory()
		{
			productManagers = new Dictionary<string, IContentManagable>();
		}

		public void Clear()
		{
			// Every manager must implement IDisposable, since the cast throws otherwise.
			foreach (string key in productManagers.Keys)
			{
				IContentManagable manager = productManagers[key];
				((IDisposable)manager).Dispose();
				manager = null;
			}
			productManagers.Clear();
		}

		public void AddManager(string uid, IContentManagable manager)
		{
			// Keys that differ only by case collide, so adding "abc" after "ABC" throws
			// ArgumentException.
			productManagers.Add(uid.ToUpper(),manager);
		}

		public IContentManagable GetManager(string uid)
		{
			uid = uid.ToUpper();
			if (productManagers.ContainsKey(uid))
				return productManagers[uid];
			else return null;
		}

		public IContentProvidable GetProvider(string uid)
		{
			uid = uid.ToUpper();
			if (productManagers.ContainsKey(uid))
				return productManagers[uid];
			else return null;
		}

		public ILicensable GetLicense(string uid)
		{
			uid = uid.ToUpper();
			if (productManagers.ContainsKey(uid))
				return productManagers[uid];
			else return null;
		}

		public IEnumerable<string> GetUIDs()
		{
			return productManagers.Keys;
		}
	}
}
