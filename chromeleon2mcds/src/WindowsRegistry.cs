/*
 * Stores and reads the application's string settings under a per-user key two levels below
 * HKEY_CURRENT_USER. Only the five names accepted by IsValidKey are used: any other name is
 * ignored on write and returns the default on read. Writes create missing keys, while reads never
 * create them and swallow every error, returning the default.
 */
using Microsoft.Win32;

namespace chromeleon2mcds
{
	internal class WindowsRegistry
	{
		internal static string cKeyElraLix = @"SOFTWARE\Elralix Research S.L.";
		internal static string cKeyApp = @"Chromeleon2mcds";

		internal static string cKeyAutomaticallyClose = "AutomaticallyClose";
		internal static string cKeyOverwrite = "Overwrite";
		
		internal static string cKeyLastDirectory = "LastDirectory";
		internal static string cKeyLastSelectionType = "LastSelectionType";
		internal static string cKeyLastUserName = "LastUserName";

		private static bool IsValidKey(string key)
		{
			return (key == cKeyAutomaticallyClose
					|| key == cKeyLastDirectory
					|| key == cKeyOverwrite
					|| key == cKeyLastSelectionType
					|| key == cKeyLastUserName)
					;
		}

		internal static void UpdateKey(string key, string value)
		{
			if (!IsValidKey(key))
			{
				return;
			}

			// CreateSubKey opens the key if it exists and creates it otherwise. Unlike in
			// GetValue, exceptions here reach the caller.
			RegistryKey wKeyElraLix = Registry.CurrentUser.CreateSubKey(cKeyElraLix);
			RegistryKey wKey = wKeyElraLix.CreateSubKey(cKeyApp);

			wKey.SetValue(key, value, RegistryValueKind.String);
			wKey.Close();
			wKeyElraLix.Close();
		}

		internal static string GetValue(string key, string aDefault = "")
		{
			if (!IsValidKey(key))
			{
                return aDefault;
			}

			var wValue = aDefault;
			
			try
			{
				var wKeyElraLix = Registry.CurrentUser.OpenSubKey(cKeyElraLix);
				if (wKeyElraLix != null)
				{
					try
					{
						var wKeyApp = wKeyElraLix.OpenSubKey(cKeyApp);
						if (wKeyApp != null)
						{
							try
							{
								// A value stored as another kind is converted with ToString, and a
								// missing name yields aDefault.
								wValue = wKeyApp.GetValue(key, aDefault).ToString();
							}
							catch {}
							wKeyApp.Close();
						}
					}
					catch {}
					wKeyElraLix.Close();
				}
			}
			catch {}

			return wValue;
		}
	}
}
