/*
 * Lets COM clients check whether a path is open and get a WIFFFile object for a given path and
 * sample index.
 */
using System;
using System.Runtime.InteropServices;


namespace CaldeVel
{
    [ComVisible(true), Guid ("6565AD88-9352-41ab-8238-4AE6F0F898F4")]
    public interface IWIFFFileControl
    {
        bool IsFileOpened(string str);

        /// <summary>
        /// Returns the concrete WIFFFile class rather than the IWIFFFile interface.
        /// </summary>
        WIFFFile GetWiffFileObject(string path, int sample);
    }
}
