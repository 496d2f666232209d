using DokanNet;

namespace App.Archives;

internal static class DokanErrorGuard
{
    /// <summary>
    /// Runs a Dokan mount step and turns the driver's DokanException into an IOException naming
    /// the mount point, so that callers handle a failed mount as any other file system error.
    /// </summary>
    internal static T Create<T>(string mountPoint, Func<T> create)
    {
        try
        {
            return create();
        }
        catch (DokanException ex)
        {
            throw new IOException(ex.Message + ": " + mountPoint, ex);
        }
    }
}
