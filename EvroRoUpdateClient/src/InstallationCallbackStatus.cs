namespace EvroRo.Update.Client
{
    /// <summary>
    /// Status reported through InstallationStatusCallback.
    /// </summary>
    public enum InstallationCallbackStatus
    {
        Progress,
        Completed,
        Error,
        Shutdown
    }
}
