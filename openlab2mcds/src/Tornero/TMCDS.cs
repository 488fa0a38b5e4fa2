namespace openlab2mcds.Tornero
{
    /// <summary>
    /// Return codes of the export steps; a run keeps the highest (see --display-output-codes).
    /// </summary>
    internal enum TMCDSError
    {
        ERROR_OK = 0,
        ERROR_INVALIDPARAMETER = 2
    }

    /// <summary>
    /// Data type markers written before a channel's metadata.
    /// </summary>
    internal class TMCDSDataType
    {
        internal enum Types
        {
            PARAMDOUBLE = 2
        }
    }
}
