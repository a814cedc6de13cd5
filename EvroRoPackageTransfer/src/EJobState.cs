namespace EvroRo.PackageTransfer
{
    /// <summary>
    /// State of a transfer job, stored by name. The views name some states differently; those
    /// names share the value of the state they stand for.
    /// </summary>
    public enum EJobState
    {
        Default, Queued, Transferring, Transferred, Failed, Installing, Installed, ReceivingManifest, Retrying, Paused,
        DownloadQueued = Queued, Waiting = Queued, Wait = Queued, Downloading = Transferring, Receiving = Transferring,
        TransferComplete = Transferred, ReadyForDownload = Transferred, Ready = Transferred, Error = Failed, Cancel = Failed,
        JOB_UNPACKING = Installing, Completed = Installed
    }
}
