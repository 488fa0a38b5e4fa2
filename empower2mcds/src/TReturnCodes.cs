namespace empower2mcds
{
    /// <summary>
    /// Outcome of one injection export; the run keeps the highest code, and both are the non-critical code 2.
    /// </summary>
    internal enum TReturnCodes
    {
        eFileExists = 2,
        eGeneralError = 2
    }
}
