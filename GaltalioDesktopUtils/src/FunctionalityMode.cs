/*
 * Holds the application-wide functionality mode in a static field. The mode stays Standard, the
 * enum's first member, until a caller sets Current.
 */
namespace Galtalio.Desktop.Utils
{
    public static class FunctionalityMode
    {
        private static FunctionalityModes _funcMode;
        public static FunctionalityModes Current
        {
            set { _funcMode = value; }
            get { return _funcMode; }
        }

       
        public enum FunctionalityModes
        {
            Standard,
            Professional,
            Trial
        };
        
        
    }
}
