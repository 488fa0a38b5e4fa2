namespace chromeleon2mcds.Tornero
{
    /// <summary>
    /// Type byte written before a metadata value: string, byte (uchar), int or double.
    /// </summary>
    internal enum HeaderValueTag : byte
    {
        HeaderValueTagTypeString = 0,
        HeaderValueTagTypeUchar = 1,
        HeaderValueTagTypeInt = 4,
        HeaderValueTagTypeDouble = 8
    }
}
