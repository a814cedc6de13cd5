namespace Galtalio.Services.Content.Providable
{
    /// <summary>
    /// Stored as an int in Product.Status; only 0 can launch, anything above it is not loaded.
    /// Names of one value are the same status.
    /// </summary>
    public enum ContentStatus
    {
        Enabled = 0,
        Initialized = Enabled,
        INSTALLED_OK = Enabled,
        Disabled = 1,
        Error = 2
    }
}
