// Stand-in for the Clearcore2 WIFF reader (licensing part): the keys are only stored; none is made or validated.
namespace Clearcore2.Licensing
{
    /// <summary>
    /// Holds the license keys that a caller hands over before it opens a file.
    /// </summary>
    public static class LicenseKeys
    {
        public static string[] Keys { get; set; }
    }
}
