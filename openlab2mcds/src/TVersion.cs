/*
 * Holds the program's version and product name as compile-time constants.
 */
namespace openlab2mcds
{
    internal static class TVersion
    {
        internal const string Version = "2.0.1.63";
        internal const string Product = "openlab282mcds";
    }
}
