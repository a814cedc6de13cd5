namespace Galtalio.Services.Content.Providable
{
    /// <summary>
    /// Licence state of a content product.
    /// </summary>
    public interface ILicensable
    {
        string UID { get; }
        ContentLicenseStatus CheckLicense();
        ContentLicenseStatus PromptLicense();
        void Deactivate(bool delete);
        string SerialNumber { get; }
        int TrialDays { get; }
    }
}
