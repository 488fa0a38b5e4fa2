/*
 * Parses the command line and either prints informational output or hands a TOptions to
 * MainChromeleon for a conversion run. The process exit code travels through Environment.ExitCode:
 * the handler and MainChromeleon set it, and Main returns it. Main forces -1 when Invoke itself
 * reports a nonzero result, such as a parse error. MainChromeleon configures logging first, then
 * runs the conversion and logs the total timing.
 */
using System;
using System.Windows.Forms;
using System.CommandLine;
using System.CommandLine.Binding;


namespace chromeleon2mcds
{
	internal static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			var wRootCommand = new RootCommand("Chromeleon 2 Mnova CDS converter" + (TVersion.Product.Contains("BETA") ? " (BETA)" : "") + ".");

			TCommandLineOptions.Setup(ref wRootCommand);
			// The type arguments must match, one for one and in order, the option and binder
			// arguments listed after the lambda.
			wRootCommand.SetHandler<bool, bool, bool, TOptions.OptFileSystem, TOptions.OptAuthentication, TOptions.OptChromeleonFilter, bool>
				(
					(productName, test, batch, fs, auth, filter, outputCodes) =>
					{
						if (productName)
						{
							TCommandLineOptions.ShowProductName();
							Environment.ExitCode = 0;
							return;
						}
						else if (outputCodes)
						{
							TCommandLineOptions.ShowOutputCodes();
							Environment.ExitCode = 0;
							return;
						}

						// The password is encrypted straight away, so TOptions carries only
						// ciphertext. It is decrypted just before logon, which works only within
						// this process run because Utils_Crypt makes its key fresh for each run.
						TOptions.OptAuthentication optAuth = new TOptions.OptAuthentication
						{
							UserName = auth.UserName,
							Password = Utils_Crypt.EncryptString(auth.Password)
						};
					  
						MainChromeleon(new TOptions(test, batch, fs, optAuth, filter));
					},
					TCommandLineOptions.OptProductName,
					TCommandLineOptions.OptTest,
					TCommandLineOptions.OptBatch,
					new TCommandLineOptions.OptFileSystemBinder(
						TCommandLineOptions.OptOverwrite ,
						TCommandLineOptions.OptDirectory,
						TCommandLineOptions.OptLogFile,
						TCommandLineOptions.OptExchangeFile),
					new TCommandLineOptions.OptAuthenticationBinder(
						TCommandLineOptions.OptUsername,
						TCommandLineOptions.OptKey),
					new TCommandLineOptions.OptChromeleonFilterBinder(
						TCommandLineOptions.OptDataVault,
						TCommandLineOptions.OptChromeleonPaths,
						TCommandLineOptions.OptInjectionFilters),
					TCommandLineOptions.OptOutputCodes
				);
			// Invoke returns nonzero when System.CommandLine reports a parse error or an unhandled
			// exception. Otherwise the handler's Environment.ExitCode stands.
			int wResult = wRootCommand.Invoke(args);
			
			if (wResult != 0)
			{ 
			    Environment.ExitCode = -1;
			}

			return Environment.ExitCode;
		}

		private static void MainChromeleon(TOptions aOptions)
		{
			var wTotalTime = new TTiming("TOTAL");
			try
			{
				// Logging is configured before the dependency test so that its failure and every
				// later error reach the file and console targets.
				TLogger.Configure();

				var wTestOk = false;
				try
				{
					wTestOk = TChromeleonInstance.TestChromeleon();
				}
				catch (Exception e)
				{
					TLogger.Error("Unable to load Chromeleon dependencies: " + e.Message);
					Environment.ExitCode = -1;
				}

				// If TestChromeleon throws, wTestOk stays false and the run is skipped, which
				// leaves the -1 exit code set by the catch.
				if(wTestOk)
				{
					var wInstance = new TChromeleonInstance(aOptions);
					Environment.ExitCode = wInstance.Run();
				}
			}
			catch (Exception e)
			{
				TLogger.Error(e.Message ?? "");
				Environment.ExitCode = -1;
			}

			// Both catch paths fall through to here, so timing is logged even after a failure.
			wTotalTime.StopAndLog();
			TTiming.LogExternalTime();
		}


	}
}
