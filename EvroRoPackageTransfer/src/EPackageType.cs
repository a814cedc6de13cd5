namespace EvroRo.PackageTransfer
{
    /// <summary>
    /// Kind of package a job downloads, stored by name. The views name some kinds differently;
    /// those names share the value of the kind they stand for.
    /// </summary>
    public enum EPackageType
    {
        Unknown, Application, Content, DataPackage, SharedContent, BadgeWindowsUpdate,
        Updater = Application, Update = Application, CTVWindowsUpdate = Application,
        UserContent = Content, WindowsUpdate = Content, PACKAGE_CONTENT = DataPackage
    }
}
