/*
 * Entry point of the command-line converter. It parses the arguments with System.CommandLine, then
 * either prints information and exits or builds a TOptions and runs the export in MainOpenlab.
 * Before exporting, it locates the OpenLAB installation through the registry, a default folder or
 * a folder dialog, and checks that the acquisition libraries exist there. The static constructor
 * hooks assembly resolution so that OpenLAB assemblies are loaded from that folder by name prefix.
 * agilentPath is the shared state linking these steps and must be set before such an assembly is
 * first needed.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using openlab2mcds.Properties;


namespace openlab2mcds 
{
	static class Program 
	{
		/// <summary>
		/// Fallback used when the registry holds no installation path.
		/// </summary>
		internal static readonly string agilentDefaultPath = "C:\\Program Files (x86)\\Agilent Technologies\\";
		/// <summary>
		/// Set in MainOpenlab and possibly replaced by CheckAgilentPath. While it is still empty,
		/// Path.Combine yields a relative path that Assembly.LoadFile rejects; the resolver then
		/// logs the error and returns null.
		/// </summary>
		internal static string agilentPath = "";

        // Dependencies
        internal static readonly string dllAgilentOpenLabCommunication 					= @"OpenLab Services\Common\Agilent.OpenLab.Communication.dll";
        internal static readonly string dllAgilentOpenLabFrameworkDataAccessCoreTypes 	= @"OpenLab Acquisition\Agilent.OpenLab.Framework.DataAccess.CoreTypes.dll";
        internal static readonly string dllAgilentOpenLabFrameworkDiagnostics 			= @"OpenLab Acquisition\Agilent.OpenLab.Framework.Diagnostics.dll";
        internal static readonly string dllAgilentOpenLabInformation 							= @"OpenLab Services\Common\Agilent.OpenLab.Information.dll";
        internal static readonly string dllAgilentOpenLabRawData 								= @"OpenLab Acquisition\Agilent.OpenLab.RawData.dll";

        internal static readonly string dllAgilentOpenLabSharedServices 						= @"OpenLab Services\Common\Agilent.OpenLab.SharedServices.dll";
        internal static readonly string dllAgilentOpenLabSharedServicesCommon 					= @"OpenLab Services\Common\Agilent.OpenLab.SharedServices.Common.dll";

        internal static readonly string dllAgilentOpenLabStorage 								= @"OpenLab Services\Server\Agilent.OpenLab.Storage.dll";
        internal static readonly string dllAgilentOpenLabStorageDialogs 						= @"OpenLab Services\Server\Agilent.OpenLab.Storage.Dialogs.dll";
        internal static readonly string dllAgilentOpenLabUIEnvironment 							= @"OpenLab Services\UI\Agilent.OpenLab.UI.Environment.dll";

        internal static readonly string dllBaseCommon 				= @"OpenLab Acquisition\BaseCommon.dll";
        internal static readonly string dllBaseDataAccess 			= @"OpenLab Acquisition\BaseDataAccess.dll";
        internal static readonly string dllBaseError 				= @"OpenLab Acquisition\BaseError.dll";
        internal static readonly string dllBaseMsUtils 				= @"OpenLab Acquisition\BaseMsUtils.dll";
        internal static readonly string dllBaseTof 					= @"OpenLab Acquisition\BaseTof.dll";

        internal static readonly string dllCoreDataAccess 			= @"OpenLab Acquisition\CoreDataAccess.dll";
        internal static readonly string dllCoreDefinitions 			= @"OpenLab Acquisition\CoreDefinitions.dll";
        internal static readonly string dllCoreTypes 				= @"OpenLab Acquisition\CoreTypes.dll";

        /// <summary>
        /// Only these libraries are checked by IsValidAgilentPath. The OpenLab Services libraries
        /// are not verified before the export starts.
        /// </summary>
        internal static List<string> dependenciesOpenLabAcquisition = new List<string>
		{
            dllAgilentOpenLabFrameworkDiagnostics,
            dllAgilentOpenLabRawData,
            dllBaseCommon,
            dllBaseDataAccess,
            dllBaseError,
            dllBaseMsUtils,
            dllBaseTof,
            dllCoreDataAccess,
            dllCoreDefinitions,
            dllCoreTypes
        };

        internal static List<string> dllOpenLab = new List<string>
		{
            dllAgilentOpenLabFrameworkDataAccessCoreTypes,
            dllAgilentOpenLabFrameworkDiagnostics,
            dllAgilentOpenLabRawData,

            dllBaseCommon,
            dllBaseDataAccess,
            dllBaseError,
            dllBaseMsUtils,
            dllBaseTof,

            

            dllCoreDataAccess,
            dllCoreDefinitions,
            dllCoreTypes,

            dllAgilentOpenLabCommunication,
            dllAgilentOpenLabInformation,
            dllAgilentOpenLabSharedServices,
            dllAgilentOpenLabSharedServicesCommon,
            dllAgilentOpenLabStorage,
            dllAgilentOpenLabStorageDialogs,
            dllAgilentOpenLabUIEnvironment,

            dllAgilentOpenLabStorage,
            dllAgilentOpenLabStorageDialogs,
            dllAgilentOpenLabUIEnvironment
        };

        /// <summary>
        /// A static constructor runs before Main, so the handlers are registered before any OpenLAB
        /// type can be first touched.
        /// </summary>
        static Program()
        {
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Matches the requested full name by prefix. For example, "BaseCommon, Version=...,
        /// Culture=neutral" maps to agilentPath combined with OpenLab Acquisition\BaseCommon.dll.
        /// Names not listed, including the OpenLab Services libraries, get null back, and the
        /// runtime's own load result stands. The same handler also serves reflection-only requests.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            TLogger.Debug($"[ASS] ondemand loading {args.Name} ...");

            string assemblyPath = "";
            if (args.Name.StartsWith("Agilent.OpenLab.Framework.DataAccess.CoreTypes"))
                assemblyPath = Path.Combine(agilentPath, dllAgilentOpenLabFrameworkDataAccessCoreTypes);

            else if (args.Name.StartsWith("Agilent.OpenLab.Framework.Diagnostics"))
                assemblyPath = Path.Combine(agilentPath, dllAgilentOpenLabFrameworkDiagnostics);

            else if (args.Name.StartsWith("Agilent.OpenLab.RawData"))
                assemblyPath = Path.Combine(agilentPath, dllAgilentOpenLabRawData);


            else if (args.Name.StartsWith("BaseCommon"))
                assemblyPath = Path.Combine(agilentPath, dllBaseCommon);
            else if (args.Name.StartsWith("BaseDataAccess"))
                assemblyPath = Path.Combine(agilentPath, dllBaseDataAccess);
            else if (args.Name.StartsWith("BaseError"))
                assemblyPath = Path.Combine(agilentPath, dllBaseError);
            else if (args.Name.StartsWith("BaseMsUtils"))
                assemblyPath = Path.Combine(agilentPath, dllBaseMsUtils);
            else if (args.Name.StartsWith("BaseTof"))
                assemblyPath = Path.Combine(agilentPath, dllBaseTof);


            else if (args.Name.StartsWith("CoreDefinitions"))
                assemblyPath = Path.Combine(agilentPath, dllCoreDefinitions);
            else if (args.Name.StartsWith("CoreDataAccess"))
                assemblyPath = Path.Combine(agilentPath, dllCoreDataAccess);
            else if (args.Name.StartsWith("CoreTypes"))
                assemblyPath = Path.Combine(agilentPath, dllCoreTypes);


            if (string.IsNullOrEmpty(assemblyPath))
            {
                TLogger.Debug($"Assembly {args.Name} not loaded...");
                return null;
            }

            Assembly dll = null;
            // A load failure is logged and null is returned, so the original load then raises its
            // own error.
            try
            {
                dll = Assembly.LoadFile(assemblyPath);
            }
            catch (Exception e)
            {
                TLogger.Error(e.Message);
            }
            return dll;
        }


		[STAThread]
		static int Main(string[] args) 
		{
			string strBeta = "openlab2mcds".Contains("BETA") ? " (BETA)" : "";
			RootCommand rootCommand = new RootCommand(description:$"OpenLab 2 Mnova CDS converter{strBeta}.");
			TCommandLineOptions.Setup(ref rootCommand);
			// The lambda parameters follow the order of the value sources listed after it, and the
			// three binders assemble the grouped option objects.
			rootCommand.SetHandler((
									bool productName, 
									bool test, 
									bool batch, 
									TOptions.OptFileSystem fileSystem, 
									TOptions.OptAuthentication auth,
									TOptions.OptOpenlabFilter filter,
                                    bool outputCodes) =>  
			{
				// The product-name flag takes precedence over the output-codes flag, and either
				// one skips the conversion entirely.
				if (productName) 
				{
					TCommandLineOptions.ShowProductName();
					Environment.ExitCode = 0;
				}
				else if (outputCodes)
				{
					TCommandLineOptions.ShowOutputCodes();
					Environment.ExitCode = 0;
				}
				else
				{
					// Encode the key before starting processing
					TOptions options = new TOptions(
						test, batch, fileSystem, 
						new TOptions.OptAuthentication() 
						{
							User = auth.User, 
							Key = Utils_Crypt.EncryptString(auth.Key) 
						},
						filter);
					MainOpenlab(options);
                }
			},
			TCommandLineOptions.OptProductName, 
			TCommandLineOptions.OptTest, 
			TCommandLineOptions.OptBatch,
			new TCommandLineOptions.OptFileSystemBinder(
					TCommandLineOptions.OptOverwrite, 
					TCommandLineOptions.OptFolder, 
					TCommandLineOptions.OptLogFile, 
					TCommandLineOptions.OptExchangeFile),
			new TCommandLineOptions.OptAuthenticationBinder(
					TCommandLineOptions.OptUser, 
					TCommandLineOptions.OptKey),
			new TCommandLineOptions.OptOpenlabFilterBinder(
					TCommandLineOptions.OptProject, 
					TCommandLineOptions.OptFolders, 
					TCommandLineOptions.OptSequences, 
					TCommandLineOptions.OptInjections),
			TCommandLineOptions.OptOutputCodes);			

			// Parse command line
			int taskOutput = rootCommand.Invoke(args);
			// A nonzero Invoke result, such as one from a parse error, forces -1. Otherwise the
			// code set inside the handler is returned.
			if (taskOutput != 0)
				Environment.ExitCode = -1;
			return Environment.ExitCode;
		}




		[STAThread]
		static void MainOpenlab(TOptions aOptions) 
		{
			Application.EnableVisualStyles();
			TTiming timingTotal = new TTiming("TOTAL", false);
			try
			{
				// Check if Agilent libraries are in place
				agilentPath = WindowsRegistry.GetValue(WindowsRegistry.cKeyAgilentPath, "");
				if (agilentPath == "")
					agilentPath = agilentDefaultPath;

                TLogger.Configure();
				aOptions.Configure();
				// Copied only after aOptions.Configure has run, so the logger follows whatever
				// interactive setting the options end up with.
				TLogger.isInteractive = TOptions.Interactive;

				// Check if Agilent dependencies are in place.
				if (!CheckAgilentPath())
				{
					Environment.ExitCode = -1;
					return;
				}

				// In interactive mode the form drives the export and supplies the exit code
				// through ReturnCode.
				if (TOptions.Interactive) 
				{
					// Interactive
					FormMain frmMain = new FormMain(aOptions);
					frmMain.ShowDialog();
					Environment.ExitCode = frmMain.ReturnCode;
				}
				else 
				{
					// Repeats the check on the folder that may have been chosen in the dialog.
					// Test runs skip it, since Run returns at once for them.
					if (!aOptions.IsOnlyTest && !IsValidAgilentPath()) 
					{
						Environment.ExitCode= -1;
						return;
					}

					TOpenlabInstance instance = new TOpenlabInstance(aOptions);
					Environment.ExitCode= instance.Run();
				}
			}
			catch(Exception ex) 
			{
				// Any exception escaping the form or the export run is logged here and becomes
				// exit code -1.
				TLogger.Error(ex.Message);
				Environment.ExitCode = -1;
			}
			// The total time is logged after success or a caught failure, but not after the early
			// returns above.
			timingTotal.StopAndLog();
			TTiming.LogExternalTime();
		}


		/// <summary>
		/// The path is valid only when the folder exists and every file in
		/// dependenciesOpenLabAcquisition is present under it.
		/// </summary>
		private static bool IsValidAgilentPath() 
		{
			if (!Directory.Exists(agilentPath)) 
				return false;
            foreach (string dll in dependenciesOpenLabAcquisition)
            {
                if (!File.Exists((Path.Combine(agilentPath, dll))))
                    return false;
            }
            return true;
		}


		/// <summary>
		/// When the path is invalid, asks the user for a folder. A confirmed choice is saved to the
		/// registry and used at once without being checked again here. Cancelling returns false,
		/// and the caller then exits with -1.
		/// </summary>
		private static bool CheckAgilentPath() 
		{
			if (!IsValidAgilentPath()) 
			{
				FormAgilentPath frm = new FormAgilentPath(agilentPath, dependenciesOpenLabAcquisition);
				if (frm.ShowDialog() != DialogResult.OK) 
				{
					return false;
				}
				
                WindowsRegistry.UpdateKey(WindowsRegistry.cKeyAgilentPath, frm.OpenLabPath);
                agilentPath = frm.OpenLabPath;
			}
			return true;
		}

	}
}
