/*
 * Bundles a transfer job with the result state and message reported for it; the constructor sets
 * all three, and they stay writable.
 */
using EvroRo.PackageTransfer;

namespace EvroRo
{
	internal sealed class InstallPackageResult
	{
		public ITransferJob Job
		{
			get;
			set;
		}

		public ResultState State
		{
			get;
			set;
		}

		public string Message
		{
			get;
			set;
		}


		public InstallPackageResult(ITransferJob job, ResultState state, string message)
		{
			Job = job;
			State = state;
			Message = message;
		}
	}
}
