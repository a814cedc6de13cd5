namespace Galtalio.Services.Content.Providable
{
    /// <summary>
    /// Callers compare the values: below 4 a module cannot launch, 4 is the trial, 5 and above
    /// is licensed and reportable. Names of one value are the same status.
    /// </summary>
    public enum ContentLicenseStatus
    {
        Demo = 0,
        Trial = 4,
        Evaluation = Trial,
        LIC_TRAIL = Trial,
        LICENSED = 5,
        Ok = LICENSED,
        Activated = LICENSED,
        INSTALL_OK = LICENSED,
        Standard = LICENSED
    }
}
