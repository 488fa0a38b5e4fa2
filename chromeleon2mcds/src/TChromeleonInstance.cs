/*
 * Drives one conversion run: logs on through the Chromeleon SDK, resolves the data URIs to
 * convert, passes each one to TDataSet.Process and then writes an exchange file listing the
 * produced files. In non-interactive mode Run builds the URIs from the data vault and paths and
 * calls InternalRun on its own thread. In interactive mode Run shows a selection form, starts
 * InternalRun on a worker through AsyncRun and blocks on the progress form. The worker waits on
 * ProgressWindowShown, so something must Set it once the progress window is up. Return codes are 0
 * for success, 1 for a cancel or an aborted logon, and negative for failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using chromeleon2mcds.Tornero;
using Thermo.Chromeleon.Sdk.Common;
using Thermo.Chromeleon.Sdk.Interfaces.Data;
using Thermo.Chromeleon.Sdk.Interfaces.UserInterface;
using Thermo.Chromeleon.Sdk.Interfaces.UserManagement;

namespace chromeleon2mcds
{
	internal class TChromeleonInstance
	{
		/// <summary>
		/// In interactive mode this is replaced by the selection form's options, so later reads see
		/// the user's choices.
		/// </summary>
		private TOptions Options;

		internal static bool TestChromeleon()
		{
			return true;
		}

		internal TChromeleonInstance (TOptions aOptions)
		{
			Options = aOptions;
		}

		private void Prepare()
		{
			// Redirection happens only when a log file name was given. A missing target, or one of
			// another type, is caught and only warned about, which leaves logging at its
			// configured path.
			if (!string.IsNullOrEmpty(Options.LogFilename))
			{
				TLogger.Debug("Redirect LOG to '" + Options.LogFilename + "'");
				try
				{
					//Redirect the path of the NLog target
					var wTarget = (NLog.Targets.FileTarget)NLog.LogManager.Configuration.FindTargetByName("log_file");
					wTarget.FileName = Options.LogFilename;
					//Force re-load configuration
					NLog.LogManager.ReconfigExistingLoggers();
				}
				catch
				{
					TLogger.Warn("Redirection of LOG failed");
				}
			}
		}

		/// <summary>
		/// Password holds the encrypted Base64 text made in Main, not the plain password.
		/// </summary>
		private bool AreValidCredentials()
		{
			return (!string.IsNullOrEmpty(Options.UserName) 
			        && !string.IsNullOrEmpty(Options.Password));
		}

		/// <summary>
		/// Runs InternalRun on a thread-pool thread so the progress dialog shown by Run can keep
		/// running. It then passes the return code to the shared FormDisplay instance.
		/// </summary>
		private async void AsyncRun()
		{
			int wReturnCode = await System.Threading.Tasks.Task.Run(() => InternalRun());
			FormDisplay.Instance.Finished(wReturnCode);
		}

		/// <summary>
		/// Auto-reset: each Set releases exactly one waiting InternalRun and then closes again.
		/// </summary>
		internal static EventWaitHandle ProgressWindowShown = new EventWaitHandle(false,EventResetMode.AutoReset);
		
		private int InternalRun()
		{
			// The header is written only after the progress window exists, because Interactive
			// text is dropped while FormDisplay.Instance is null.
			if(TOptions.Interactive) 
			{
				ProgressWindowShown.WaitOne();
				TLogger.HeaderInfo(TOptions.Interactive);
			}

			var wReturnCode = 0;
			TLogger.Info("Starting export to TORNERO format");
			
			TLogger.Interactive("\n");
			
			try
			{
				TFileSystem.SetupDirectory(Options.BaseDirectoryPath);
				
				TLogger.Debug("Processing ...");
				var wFilenames = new List<string>();
				// Each URI gets fresh metadata and its own filename list. Return codes combine by
				// keeping the highest: per-URI codes 0, 2, 1 give 2, and codes -1, 0 give 0.
				for (var i = 0; i < Options.ChromeleonUris.Count; i++)
				{
					var wChromeleonUri = Options.ChromeleonUris[i];

					var wTiming = new TTiming("Processing URI");
					
					var wMetadata = GetTorneroChromeleonMetadata();
					var wCurrentFilenames = new List<string>();
					var wTempReturnCode = TDataSet.Process(wChromeleonUri, Options, ref wMetadata, ref wCurrentFilenames);
					if (wReturnCode < wTempReturnCode)
					{
						wReturnCode = wTempReturnCode;
					}
					wFilenames.AddRange(wCurrentFilenames);
					wTiming.StopAndLog();

					// The separator goes between URIs only, not after the last one.
					if (i != Options.ChromeleonUris.Count - 1)
					{
						TLogger.Interactive(" -- ");
					}
				}
				TLogger.Interactive("\n");

				//Make sure that at least one .tornero file was actually converted
				if (wFilenames.Where(x => x.EndsWith(".tornero")).ToList().Count == 0)
				{
					// Only names ending in ".tornero" count. This ApplicationException maps to -1
					// in the first catch below.
					throw new ApplicationException("No injections were actually processed");
				}

				//Save the exchange file
				TExchange.GenerateExchangeFile(Options.ExchangeFile, Options.BaseDirectoryPath, wFilenames);

				TLogger.Debug("ALL URI have been processed");
			}
			catch (ApplicationException e)
			{
				// Catch order matters: ApplicationException gives -1, IOException gives -11 and
				// anything else gives -111. The general catch must stay last.
				TLogger.Error(e.Message);
				wReturnCode = -1;
			}
			catch (System.IO.IOException e)
			{
				TLogger.Error(e.Message);
				wReturnCode = -11;
			}
			catch (Exception e)
			{
				TLogger.Error(e.Message);
				wReturnCode = -111;
			}
			
			return wReturnCode;
		}

		internal int Run()
		{
			var wTiming = new TTiming("Run");

			// Test mode returns before log redirection and logon, so it confirms only that the
			// arguments parsed and the dependency test passed.
			if (Options.IsOnlyTest)
			{
				return 0;
			}
			
			Prepare();
			
			// TOptions collects these messages. Any entry aborts the run before the SDK scope is
			// opened.
			if (Options.ErrorMessages.Count > 0)
			{
				foreach (var msg in Options.ErrorMessages)
				{
					TLogger.Error(msg);
				}

                return -1;
			}

			var wReturnCode = 0;
			// The SDK calls below run inside this scope, which is disposed on every return from
			// the block, including the cancel paths.
			using (new CmSdkScope())
			{
                // This is null when no role has exactly this name, and it is passed as-is to both
                // silent logon calls.
                IRole wRoleToLogOn = CmSdk.Logon.AvailableRoles.FirstOrDefault(r => string.Equals(r.Name, "Full Access"));

				// Decryption succeeds only because Main encrypted the password in this same
				// process with the per-run key.
				if (AreValidCredentials())
				{
					try
					{
						CmSdk.Logon.DoSilentLogon(Options.UserName, Utils_Crypt.DecryptString(Options.Password), wRoleToLogOn);
					}
					catch (UserManagementException)
					{
						TLogger.Warn("Login with command line credentials failed");
					}
				}

				// Logon is tried in this order: command-line credentials, then the SDK logon
				// dialog when interactive, otherwise a silent logon with empty credentials. A
				// UserManagementException from the fallback is swallowed, and the IsLoggedOn check
				// below handles the failure.
				if (!CmSdk.Logon.IsLoggedOn)
				{
                    try
                    {
	                    if (TOptions.Interactive)
	                    {
		                    CmSdk.Logon.DoLogon();
		                    if (!CmSdk.Logon.IsLoggedOn)
		                    {
			                    TLogger.Info("Logon aborted");
			                    // A logon the user aborts returns 1, the same code as a cancel,
			                    // not a failure code.
			                    Finish();
			                    return 1;
		                    }
	                    }
	                    else
	                    {
							CmSdk.Logon.DoSilentLogon("", "", wRoleToLogOn);
	                    }
                    }
                    catch (UserManagementException ) {}

				}

				if (!CmSdk.Logon.IsLoggedOn)
				{
					Finish();
					TLogger.Error("Login failed");
						
					return -1;
				}
				
				TLogger.Trace("User is " + CmSdk.Logon.LoggedOnUserName);

				// AsyncRun must start before ShowDialog, since ShowDialog blocks this thread until
				// the progress form closes.
				if (TOptions.Interactive)
				{
					var wForm = new FormSelection(Options);
					if (wForm.ShowDialog() != DialogResult.OK )
					{
						return CanceledByUser();
					}
					wForm.AutoLoad = false;
					Options = wForm.Options;
					
					AsyncRun();
					var wDisplay = new FormDisplay();
					wDisplay.ShowDialog();
					// The return code is read from the progress form after it closes; the form
					// receives InternalRun's code through Finished.
					wReturnCode = wDisplay.ReturnCode;
				}
				else
				{
					// GetUris throws ApplicationException for an item that cannot be loaded. That
					// exception leaves Run, and MainChromeleon's catch turns it into -1.
					Options.ChromeleonUris = GetUris(Options.ChromeleonDataVault, Options.ChromeleonPaths);
					wReturnCode = InternalRun();
				}
				
				// This check runs after processing. With no URIs the run ends as a cancel with
				// code 1 and returns before DoLogoff and the final timing.
				if (Options.ChromeleonUris.Count == 0)
				{
					return CanceledByUser();
				}
				
				CmSdk.Logon.DoLogoff();
			}

			Finish();

			wTiming.StopAndLog();
			
			return wReturnCode;
		}

		private void Finish()
		{
			TLogger.Debug("Execution finished");
		}

		private int CanceledByUser()
		{
			TLogger.Info("Process canceled");
			Thread.Sleep(1000);
			return 1;
		}

		/// <summary>
		/// Built anew for each URI, so the UTC time is taken when that URI starts. Lists are joined
		/// with "|", except injection filters, which use "/".
		/// </summary>
		private List<TMetadata> GetTorneroChromeleonMetadata()
		{
			var wMetadata = new List<TMetadata>();
			
			// UTC time
			TBase.AddMetadata(ref wMetadata, "UTCDateTime", DateTime.UtcNow.ToString());

			// Arguments
			TBase.AddMetadata(ref wMetadata, "Interactive", TOptions.Interactive);
			TBase.AddMetadata(ref wMetadata, "OutputFolder", Options.BaseDirectoryPath);
			TBase.AddMetadata(ref wMetadata, "Username", Options.UserName);

			TBase.AddMetadata(ref wMetadata, "ChromeleonUris", string.Join("|", Options.ChromeleonUris));
			TBase.AddMetadata(ref wMetadata, "ChromeleonDataVault", Options.ChromeleonDataVault);
			TBase.AddMetadata(ref wMetadata, "ChromeleonPaths", string.Join("|", Options.ChromeleonPaths));
			TBase.AddMetadata(ref wMetadata, "ChromeleonInjectionFilters", string.Join("/", Options.ChromeleonInjectionFilters));

			return wMetadata;
		}

		/// <summary>
		/// Reads the last selection type stored in the registry and adds that type's filter first.
		/// A missing or unknown value falls back to the injection order.
		/// </summary>
		private static void AddFilters(IObjectPickerDialog aPicker )
		{
			var wLastSelection = WindowsRegistry.GetValue(WindowsRegistry.cKeyLastSelectionType, "injection");

			if (wLastSelection.Equals("folder") )
			{
				aPicker.AddFilter(typeof(IFolder));
				aPicker.AddFilter(typeof(IInjection));
				aPicker.AddFilter(typeof(ISequence));
			}
			else if (wLastSelection.Equals("sequence") )
			{
				aPicker.AddFilter(typeof(ISequence));
				aPicker.AddFilter(typeof(IFolder));
				aPicker.AddFilter(typeof(IInjection));
			}
			else
			{
				aPicker.AddFilter(typeof(IInjection));
				aPicker.AddFilter(typeof(ISequence));
				aPicker.AddFilter(typeof(IFolder));
			}
		}

		/// <summary>
		/// Trims slashes from both ends of the vault and of each path so that exactly one slash
		/// joins them: "X/" and "/a/b/" become "X/a/b". The joined text must form an absolute URI,
		/// or the Uri constructor throws. Items that load but are neither sequences nor folders are
		/// dropped, so the result can be shorter than aPaths.
		/// </summary>
		internal static List<string> GetUris(string aDataVault, List<string> aPaths)
		{
			var wResult = new List<string>();

			var wChars = new[] {'/'};
			var wDataVault = aDataVault.Trim(wChars);

			foreach (var wPath in aPaths)
			{
				var wTrimmedPath = wPath.Trim(wChars);
				var wUri = new Uri(wDataVault + "/" + wTrimmedPath);

				var wUriStr = wUri.ToString();
				
				if (!CmSdk.GetItemFactory().TryGetItem(wUri, out IDataItem wItem))
				{
					throw new ApplicationException("The loading of '" + wUriStr + "' failed");
				}
				wItem.Reload();

				if (wItem is ISequence || wItem is IFolder )
				{
					wResult.Add(wUriStr);
				}
			}
			
			return wResult;
		}

		/// <summary>
		/// Shows the SDK object picker and turns its selection into a URI list, filling the ref
		/// arguments with the related names. The ref outputs are cleared first and rebuilt from
		/// hash sets, so duplicates collapse and order is not kept. If the dialog is canceled, they
		/// stay empty and dataVault is "". Each accepted item writes its type to the registry, so
		/// the type of the last item wins. All accepted items must share one data vault, otherwise
		/// ApplicationException is thrown.
		/// </summary>
		internal static List<string> GetUris(ref List<string> injections, ref List<string> sequences, ref List<string> folders, ref string dataVault)
		{
			var wResult = new List<string>();
			
			var wInjections = new HashSet<string>();
			var wSequences = new HashSet<string>();
			var wFolders = new HashSet<string>();
			var wDataVaults = new HashSet<string>();

			injections.Clear();
			sequences.Clear();
			folders.Clear();
			dataVault = "";

            var wPicker = CmSdk.GetUserInterfaceFactory().CreateObjectPickerDialog();
			AddFilters(wPicker);

			if (wPicker.ShowDialog() == DialogResult.OK)
			{
				foreach (var url in wPicker.SelectedUrls)
				{
					if (!CmSdk.GetItemFactory().TryGetItem(url, out IDataItem wItem))
					{
						throw new ApplicationException(string.Format("The loading of '{0}' failed", url));
					}
					wItem.Reload();

					// For an injection, the name of its parent sequence and the folder above that
					// sequence are recorded too. When the injection has no parent sequence, a
					// folder directly above it is recorded instead.
					if (wItem is IInjection wInjection)
					{
						WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastSelectionType, "injection");
						wInjections.Add(wInjection.Name);
						
						if (wInjection.Parent is ISequence wSequence)
						{
							wSequences.Add(wSequence.Name);
							
							if (wSequence.Parent is IFolder wFolder)
							{
								// Folders are stored relative to their data vault.
								wFolders.Add(GetRelativeUrl(wFolder));
							}
						}
						else if (wInjection.Parent is IFolder wFolder)
						{
							wFolders.Add(GetRelativeUrl(wFolder));
						}
					}
					else if ( wItem is ISequence wSequence)
					{
						WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastSelectionType, "sequence");
						wSequences.Add(wSequence.Name);
						if (wSequence.Parent is IFolder wFolder)
						{
							wFolders.Add(GetRelativeUrl(wFolder));
						}
					}
					else if (wItem is IFolder wFolder)
					{
						WindowsRegistry.UpdateKey(WindowsRegistry.cKeyLastSelectionType, "folder");
						wFolders.Add(GetRelativeUrl(wFolder));
					}
					else
					{
						// Items of any other type count toward neither the result nor the data
						// vault check.
						continue;
					}
					
					wResult.Add(url.ToString());
					wDataVaults.Add(wItem.DataVault.ToString());
				}

				TLogger.Info("Selected URIs: " + string.Join(",", wResult));

				// Fails on zero vaults (no usable item selected) as well as on a mix of vaults.
				if (wDataVaults.Count != 1)
				{
					throw new ApplicationException("Inconsistent selection");
				}
			}

			injections = wInjections.ToList();
			sequences = wSequences.ToList();
			folders = wFolders.ToList();
			dataVault = wDataVaults.Count > 0 ? wDataVaults.First() : "";

			return wResult;
		}

		/// <summary>
		/// Strips the data vault prefix from the folder URL: vault "V" and URL "V/a/b" give "/a/b".
		/// An empty vault, or a URL that does not start with it, throws ApplicationException.
		/// </summary>
		private static string GetRelativeUrl(IFolder folder)
		{
			var wUri = folder.Url.ToString();
			var wDataVault = folder.DataVault.ToString();

			if (wDataVault.Length == 0 || !wUri.StartsWith(wDataVault))
			{
				throw new ApplicationException(string.Format("Inconsistent folder '{0}' selection", folder.Url));
			}

			return wUri.Substring(wDataVault.Length);
		}
	}
}
