/*
 * Stores and reads string settings in a per-application subkey under HKEY_CURRENT_USER. Both
 * methods first check the value name against a fixed set of allowed names and quietly ignore any
 * other name.
 */
using Microsoft.Win32;

namespace empower2mcds
{
	internal class WindowsRegistry
	{
		internal static string cKeyElraLix = @"SOFTWARE\Elralix Research S.L.";
		internal static string cKeyApp = @"Empower2mcds";
		internal static string cKeyAutomaticallyClose = "AutomaticallyClose";
		internal static string cKeyOverwrite = "Overwrite";
		internal static string cKeyLastDirectory = "LastDirectory";
		internal static string cKeyLastSelectionType = "LastSelectionType";
		internal static string cKeyLastUserName = "LastUserName";
		internal static string cKeyGetCentroid = "GetCentroid";

		/// <summary>
		/// Only these six names can be written or read; for any other name, UpdateKey does nothing
		/// and GetValue returns the default.
		/// </summary>
		private static bool IsValidKey(string key)
		{
			return key == cKeyAutomaticallyClose ||
				key == cKeyLastDirectory ||
				key == cKeyOverwrite ||
				key == cKeyLastSelectionType ||
				key == cKeyLastUserName ||
				key == cKeyGetCentroid;
		}

		internal static void UpdateKey(string key, string value)
		{
			if (!IsValidKey(key))
			{
				return;
			}

			// CreateSubKey opens the key, or creates it when it is missing, so the first save
			// builds the whole path.
			RegistryKey masterKey = Registry.CurrentUser.CreateSubKey(cKeyElraLix);
			RegistryKey subkey = masterKey.CreateSubKey(cKeyApp);
			subkey.SetValue(key, value, RegistryValueKind.String);
			subkey.Close();
			masterKey.Close();
		}

		internal static string GetValue(string key, string aDefault = "")
		{
			if (!IsValidKey(key))
			{
				return aDefault;
			}

			// If the key or value is missing, or an exception is caught, this default is returned
			// in place of a stored value.
			string value = aDefault;

			try
			{
				RegistryKey masterKey = Registry.CurrentUser.OpenSubKey(cKeyElraLix);
				if (masterKey != null)
				{
					try
					{
						RegistryKey subkey = masterKey.OpenSubKey(cKeyApp);
						if (subkey != null)
						{
							try
							{
								value = subkey.GetValue(key, aDefault).ToString();
							}
							catch { }
							subkey.Close();
						}
					}
					catch
					{
					}

					masterKey.Close();
				}
			}
			catch
			{
			}

			return value;
		}
	}
}
