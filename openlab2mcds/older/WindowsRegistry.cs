/*
 * Keeps the application's per-user settings as string values under a fixed subkey of
 * HKEY_CURRENT_USER. Only six value names are accepted; any other name makes UpdateKey do nothing
 * and makes GetValue return the default. Writing creates the subkeys when they are missing, while
 * reading never throws and falls back to the default.
 */
using System;
using Microsoft.Win32;

namespace openlab2mcds
{
    internal class WindowsRegistry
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
        /// The two key-path constants are not value names, so they are rejected here.
        /// </summary>
        private static bool IsValidKey(string key)
        {
            return key == cKeyAutomaticallyClose ||
                    key == cKeyLastDirectory ||
                    key == cKeyOverwrite ||
                    key == cKeyLastSelectionType ||
                    key == cKeyLastUserName || key == cKeyAgilentPath;
        }

        internal static void UpdateKey(string key, string value)
        {
            if (!IsValidKey(key))
                return;

            // CreateSubKey opens the key if it exists and creates it otherwise. Values are always
            // stored as REG_SZ strings.
            var software = Registry.CurrentUser.CreateSubKey(cKeyElraLix);
            var app = software.CreateSubKey(cKeyApp);
            app.SetValue(key, value, RegistryValueKind.String);
            app.Close();
            software.Close();
        }

        internal static string GetValue(string key, string aDefault = "")
        {
            if (!IsValidKey(key))
                return aDefault;

            // result starts at the default, so a missing subkey, a missing value or any exception
            // swallowed by the empty catches returns aDefault.
            var result = aDefault;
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
                                // GetValue yields aDefault when the name is absent. A value of
                                // another kind is turned into text, so a DWORD of 5 becomes "5".
                                result = app.GetValue(key, aDefault).ToString();
                            }
                            catch
                            {
                            }
                            app.Close();
                        }


                    }
                    catch
                    {
                    }
                    software.Close();
                }
            }
            catch
            {
            }

            return result;
        }
    }
}
