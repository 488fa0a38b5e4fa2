/// <summary>
/// Declares delegate types that take some arguments by ref, which Action cannot express, and holds
/// the product name and version constants.
/// </summary>
internal delegate void TMethodToAction<T1, T2, T3, T4, T5>(
    T1 aArg1, T2 aArg2, ref T3 aArg3, T4 aArg4, T5 aArg5);

internal delegate void TMethodToAction<T1, T2, T3, T4, T5, T6>(
    T1 aArg1, T2 aArg2, ref T3 aArg3, ref T4 aArg4, T5 aArg5, T6 aArg6);

internal delegate void TMethodToAction<T1, T2, T3, T4, T5, T6, T7, T8>(
    T1 aArg1, T2 aArg2, T3 aArg3, T4 aArg4, ref T5 aArg5, ref T6 aArg6, T7 aArg7, T8 aArg8);

namespace empower2mcds {
    internal static class TVersion {
        internal const string Version = "1.4.0.21";
        internal const string Product = "empower2mcds";
    }
}
