using System.Resources;

namespace Galtalio.Desktop.SCORM.Data
{
    /// <summary>
    /// Represents the data bind direction.
    /// </summary>
    public enum DataBindDirectionEnum
    {
        Load,
        Save
    }
}
