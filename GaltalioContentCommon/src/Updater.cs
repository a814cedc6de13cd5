/*
 * Abstract step that updates a database from a given version.
 */
using System.Data;

namespace Galtalio.Content.Common
{
    public abstract class Updater
    {
        public abstract bool Run(IDbConnection db, string version);
    }
}
