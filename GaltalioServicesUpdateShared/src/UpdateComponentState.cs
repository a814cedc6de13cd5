/*
 * Install state of an UpdateComponent; Default is 0, the value of an unset field.
 */
namespace Galtalio.Services.Update.Shared
{
    public enum UpdateComponentState
    {
        Default,
        Installed
    }
}
