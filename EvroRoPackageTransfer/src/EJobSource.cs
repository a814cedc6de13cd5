/*
 * Names where a transfer job comes from. BITS is the only source defined.
 */
namespace EvroRo.PackageTransfer
{
    public enum EJobSource
    {
        BITS
    }
}
