/*
 * Stores and reads string settings under HKEY_CURRENT_USER, in the subkey cKeyApp below
 * cKeyElraLix. Both methods accept only the six value names checked by IsValidKey and ignore any
 * other name without error.
 */
using System;
using Microsoft.Win32;

namespace openlab2mcds
{
    class WindowsRegistry
    {
        internal static string cKeyElraLix = @"SOFTWARE\Elralix Research S.L.";
        internal static string cKeyApp = "Openlab2mcds";
        internal static string cKeyAutomaticallyClose = "AutomaticallyClose";
        internal static string cKeyOverwrite = "Overwrite";
        internal static string cKeyLastDirectory = "LastDirectory";
        internal static string cKeyLastSelectionType = "LastSelectionType";
        internal static string cKeyLastUserName = "LastUserName";
        internal static string cKeyAgilentPath = "AgilentPath";

        /// <summary>
        /// CreateSubKey opens each key or creates it when missing. Registry errors are not caught
        /// here and reach the caller.
        /// </summary>
        internal static void UpdateKey(string key, string value)
        {
            if (!IsValidKey(key)) return;
            RegistryKey software = Registry.CurrentUser.CreateSubKey(cKeyElraLix);
            RegistryKey app = software.CreateSubKey(cKeyApp);
            app.SetValue(key, value, RegistryValueKind.String);
            app.Close();
            software.Close();
        }

        /// <summary>
        /// Returns aDefault when the name is not allowed, a subkey is missing or a read throws,
        /// since every exception is swallowed. A stored value of another kind is returned through
        /// ToString.
        /// </summary>
        internal static string GetValue(string key, string aDefault = "")
        {
            if (!IsValidKey(key)) return aDefault;
            string value = aDefault;
            try
            {
                var software = Registry.CurrentUser.OpenSubKey(cKeyElraLix);
                if (software != null)
                {
                    try
                    {
                        var app = software.OpenSubKey(cKeyApp);
                        if (app != null)
                        {
                            try
                            {
                                value = app.GetValue(key, aDefault).ToString();
                            }
                            catch (Exception) { }
                            app.Close();
                        }
                    }
                    catch (Exception) { }
                    software.Close();
                }
            }
            catch (Exception) { }
            return value;
        }


        /// <summary>
        /// Uses exact, case-sensitive comparison against the constants above.
        /// </summary>
        private static bool IsValidKey(string key)
        {
            return key == cKeyAutomaticallyClose || key == cKeyLastDirectory || key == cKeyOverwrite || key == cKeyLastSelectionType || key == cKeyLastUserName || key == cKeyAgilentPath;
        }
    }

}
