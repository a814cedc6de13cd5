using System.Data;

namespace Galtalio.Services.Content.Providable
{
    /// <summary>
    /// Installs a content product into, and removes it from, the user database.
    /// </summary>
    public interface IContentManagable : IContentProvidable, ILicensable
    {
        bool Install(IDbConnection db);
        bool Uninstall(IDbConnection db);
        bool Update(IDbConnection db, string fromversion);
    }
}
