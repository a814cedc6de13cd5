using System;

namespace Galtalio.Desktop
{
	/// <summary>
	/// Const values are copied into callers at compile time, so referencing assemblies must rebuild
	/// after changes.
	/// </summary>
	sealed class ComponentVersion
	{
		/// <summary>
		/// Assembly version.
		/// </summary>
		public const string Version = "1.2.3.0";

		/// <summary>
		/// File version.
		/// </summary>
		public const string FileVersion = "1.2.3.0";

		/// <summary>
		/// Informational (product) version.
		/// </summary>
		public const string InformationalVersion = "1.2.3.0";
	}
}
