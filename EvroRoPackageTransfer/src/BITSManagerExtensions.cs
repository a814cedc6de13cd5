/*
 * Adds a lookup on the BITS manager that returns null instead of throwing whenever GetJob fails
 * for any reason.
 */
using Galtalio.Services.Update.BITS;

namespace EvroRo.PackageTransfer
{
    public static class BITSManagerExtensions
    {
        public static Job GetJobOrNull(this Manager manager, System.Guid jobId)
        {
            Job result = null;

            try
            {
                result = manager.GetJob(jobId);
            }
            catch
            {
                result = null;
            }

            return result;
        }
    }
}
