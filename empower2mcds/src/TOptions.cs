/*
 * Turns the parsed command-line groups (file system, authentication, Empower filter) into flat
 * option fields, and Configure then checks that a non-interactive run has what it needs. The
 * constructor first calls Setup to reset every instance field to an empty default, then copies in
 * only the values that were supplied. Interactive and Overwrite are static, so all instances share
 * them and they hold the values set by the most recently constructed one. Configure and
 * OptionHasValue report problems by adding text to ErrorMessages instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using empower2mcds.Tornero;
using NLog;

namespace empower2mcds
{
	internal class TOptions
	{
		internal static bool Interactive = true;
		internal static bool Overwrite = false;

		#region Input Processing
		internal string UserName;
		internal string Password;
		internal string Service;
		internal List<string> SelectedProjectPath;
		internal List<string> SampleSetNameInputList;
		internal List<string> SampleNameInputList;
		internal List<string> VialInputList;
		internal List<int> InjectionInputList;
		internal bool IsOnlyTest;
		internal bool IsCentroidOption;

		internal string FolderPath;
		internal string ExchangeFile;
		internal string LogFilename;

		#endregion
		internal class OptAuthentication
		{
			internal string User { get; set; }
			internal string Key { get; set; }
			internal string Service { get; set; }
		}

		internal class OptFileSystem
		{
			internal bool Overwrite { get; set; }
			internal string Folder { get; set; }
			internal string LogFile { get; set; }
			internal string ExchangeFile { get; set; }
		}

		internal class OptEmpowerFilter
		{
			internal string Project { get; set; }
			internal string SampleSetList { get; set; }
			internal string SampleNameList { get; set; }
			internal string InjectionList { get; set; }
			internal string VialList { get; set; }
		}
		#region ErrorMessages

		internal List<string> ErrorMessages;

		#endregion ErrorMessages

		internal TOptions(bool aTest, bool aBatch, bool aCentroid, OptFileSystem aFileSystem, OptAuthentication aAuthentication, OptEmpowerFilter aFilter)
		{
			Setup();

			IsOnlyTest = aTest;
			// In test mode the constructor stops here, so paths, credentials, filters and
			// Overwrite keep their Setup or earlier values; only Interactive is forced to false.
			if (IsOnlyTest)
			{
				Interactive = !IsOnlyTest;

				return;
			}

			Interactive = !aBatch;
			Overwrite = aFileSystem.Overwrite;
			IsCentroidOption = aCentroid;
			if (aFileSystem.Folder != null)
			{
				FolderPath = aFileSystem.Folder;
			}
			if (aFileSystem.LogFile != null)
			{
				LogFilename = aFileSystem.LogFile;
			}
			if (aFileSystem.ExchangeFile != null)
			{
				ExchangeFile = aFileSystem.ExchangeFile;
			}

			if (aAuthentication.User != null)
			{
				UserName = aAuthentication.User;
			}
			if (aAuthentication.Key != null)
			{
				Password = aAuthentication.Key;
			}
			if (aAuthentication.Service != null)
			{
				Service = aAuthentication.Service;
			}

			if (aFilter.Project != null)
			{
				// The project path is split on '/', so "Root/Sub/Proj" gives the levels Root, Sub
				// and Proj.
				SelectedProjectPath = aFilter.Project.Split('/').ToList();
			}
			if (aFilter.SampleSetList != null)
			{
				SampleSetNameInputList = aFilter.SampleSetList.Split('|').ToList();
			}
			if (aFilter.SampleNameList != null)
			{
				SampleNameInputList = aFilter.SampleNameList.Split('|').ToList();
			}
			if (aFilter.InjectionList != null)
			{
				// int.Parse turns "1|3|5" into [1, 3, 5], but a non-numeric or empty entry throws
				// a FormatException out of the constructor.
				InjectionInputList = aFilter.InjectionList.Split('|').Select(int.Parse).ToList();
			}
			if (aFilter.VialList != null)
			{
				VialInputList = aFilter.VialList.Split('|').ToList();
			}
		}

		private void Setup()
		{
			ErrorMessages = new List<string>();

			UserName = "";
			Password = "";
			Service = "";
			SelectedProjectPath = new List<string>();
			SampleSetNameInputList = new List<string>();
			SampleNameInputList = new List<string>();
			VialInputList = new List<string>();
			InjectionInputList = new List<int>();
			// The centroid default is read from TChannel.getCentroidData, and it survives only in
			// test mode.
			IsCentroidOption = TChannel.getCentroidData;
			IsOnlyTest = false;

			FolderPath = "";
			ExchangeFile = "";
			LogFilename = "";
		}

		private bool OptionHasValue(string aKey, int aIdx, int aLength)
		{
			// aIdx is where the option's value should be; once it reaches aLength no value is
			// left, so an error is recorded and false is returned.
			if (aIdx >= aLength)
			{
				ErrorMessages.Add("Mising value for '" + aKey + "' option");
				return false;
			}

			return true;
		}

		internal void Configure()
		{
			if (!Interactive)
			{
				// Because Interactive is static, this follows the last constructor's batch flag;
				// Split always yields at least one element, so any supplied project passes the
				// count test.
				if (string.IsNullOrEmpty(FolderPath) || SelectedProjectPath.Count < 1)
				{
					ErrorMessages.Add("Non-interactive mode requires an output directory (-f) and a project path (-p)");
				}
			}
		}
	}
}
