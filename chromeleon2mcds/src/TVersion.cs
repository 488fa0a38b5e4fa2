/*
 * Fixed version and product name strings, kept as compile-time constants.
 */
namespace chromeleon2mcds
{
    internal static class TVersion
    {
        internal const string Version = "1.3.0.106";
        internal const string Product = "chromeleon2mcds";
    }
}
