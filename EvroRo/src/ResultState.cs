/*
 * Lists the three outcomes an operation can end with.
 */
namespace EvroRo
{
    internal enum ResultState 
    {
        Completed,
        Cancelled,
        Error
    }
}
