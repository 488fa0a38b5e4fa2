using System;
using System.CommandLine;
using System.Windows.Forms;

namespace empower2mcds {
    /// <summary>
    /// Executable entry point and command line handling
    /// </summary>
    static class Program {
        #region Main
        /// <summary>
        /// Entry point of the executable. Check that arguments are well given, then run the empower2mcds
        /// functionality.
        /// </summary>
        [STAThread]
        static int Main(string[] args) {
#if BETA
            string beta = " (BETA)";
#else
            string beta = "";
#endif // BETA
            var rootCommand = new RootCommand("Empower 2 Mnova CDS converter" + beta + ".");

            TCommandLineOptions.Setup(ref rootCommand);
            rootCommand.SetHandler(
                (productName, test, batch, centroid, fileSystem, auth, filter, outputCodes) => {
                    if(productName) {
                        TCommandLineOptions.ShowProductName();
                        Environment.ExitCode = 0;
                    } else {
                        if(outputCodes) {
                            TCommandLineOptions.ShowOutputCodes();
                            Environment.ExitCode = 0;
                        } else {
                            MainEmpower(new TOptions(test, batch, centroid, fileSystem, new TOptions.OptAuthentication {
                                User = auth.User,
                                Key = Utils_Crypt.EncryptString(auth.Key),
                                Service = auth.Service
                            }, filter));
                        }
                    }
                }, TCommandLineOptions.OptProductName, TCommandLineOptions.OptTest,
                TCommandLineOptions.OptBatch, TCommandLineOptions.OptCentroid,
                new TCommandLineOptions.OptFileSystemBinder(TCommandLineOptions.OptOverwrite,
                  TCommandLineOptions.OptFolder, TCommandLineOptions.OptLogFile, TCommandLineOptions.OptExchangeFile),
                new TCommandLineOptions.OptAuthenticationBinder(TCommandLineOptions.OptUser,
                  TCommandLineOptions.OptKey, TCommandLineOptions.OptService),
                new TCommandLineOptions.OptEmpowerFilterBinder(TCommandLineOptions.OptProject,
                  TCommandLineOptions.OptSampleSets, TCommandLineOptions.OptSampleNames,
                  TCommandLineOptions.OptInjections, TCommandLineOptions.OptVials),
                TCommandLineOptions.OptOutputCodes);

            if(rootCommand.Invoke(args) != 0) {
                Environment.ExitCode = -1;
            }
            return Environment.ExitCode;
        }

        private static void MainEmpower(TOptions options) {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try {
                TLogger.Configure();
                options.Configure();
                //
                // Test Empower dependencies.
                //
                bool valid = false;
                try {
                    valid = TEmpowerInstance.TestEmpower();
                } catch(Exception e) {
                    TLogger.Error("Unable to load Empower dependencies: " + e.Message);
                    Environment.ExitCode = -1;
                }
                if(valid) {
                    if(TOptions.Interactive) {
                        FormMain form = new(options);
                        form.ShowDialog();
                        Environment.ExitCode = form.ReturnCode;
                    } else {
                        TEmpowerInstance e = new(options);
                        Environment.ExitCode = e.Run();
                    }
                }
            } catch(Exception e) {
                TLogger.Error(e.Message ?? "");
                Environment.ExitCode = -1;
            }
        }
        #endregion // Main
    }
}
