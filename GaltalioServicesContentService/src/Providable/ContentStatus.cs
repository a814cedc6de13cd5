namespace Galtalio.Services.Content.Providable
{
    /// <summary>
    /// Stored as an int in Product.Status; only 0 is usable, above it the content is disabled or
    /// failed to load.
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
