using System;
using System.Runtime.InteropServices;

namespace CaldeVel
{
    /// <summary>
    /// Emulates the WIFFFileControl object in the wiff library
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("0CD6BD2B-2F3A-3E60-B861-90616DEE2BE1")]
    public class WIFFFileControl : IWIFFFileControl
    {
        public WIFFFileControl() { }

        public bool IsFileOpened(string str)
        {
            // Always return false because we create the actual wiff files at the moment
            // we call GetWiffFileObject() -- we don't have a way to emulate the
            // singleton nature of the control that is yielding our WIFFFile objects
            return false;
        }

        public WIFFFile GetWiffFileObject(string path, int sample)
        {            
            return new WIFFFile(path);
        }
    }
}
