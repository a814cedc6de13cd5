/*
 * Holds the assembly, file and informational version strings as constants.
 */
namespace Galtalio.Desktop
{
    internal sealed class ComponentVersion
    {
	    public const string Version = "1.2.3.0";
		public const string FileVersion = "1.2.3.0";
        public const string InformationalVersion = "1.2.3.0";
    }
}
