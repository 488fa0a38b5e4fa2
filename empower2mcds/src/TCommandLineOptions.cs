/*
 * Declares the converter's command line options as shared static objects, configures their
 * defaults, arity and validators on a root command, and turns parsed values into the option groups
 * the rest of the program consumes. Setup has to run before parsing, because it registers the
 * options and attaches the validators. The binder classes later read values back through the same
 * static option instances, so the instances passed to them must be the ones registered.
 * ShowProductName and ShowOutputCodes just print fixed text to the console.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.Binding;
using System.IO;

namespace empower2mcds {
    /// <summary>
    /// Store the list of command line options associated with their required parameters, default values
    /// and description.
    /// </summary>
    internal class TCommandLineOptions {
        /// <summary>
        /// Each option is one static instance shared by Setup, the validators and the binders;
        /// parse results are looked up by this instance, so replacing a field after Setup would
        /// disconnect it from parsed values.
        /// </summary>
        internal static Option<bool> OptBatch = new(aliases: new[] { "--batch", "-b" },
          description: "Activate the batch mode.");
        internal static Option<bool> OptOverwrite = new(aliases: new[] { "--overwrite", "-w" },
          description: "Activate overwriting of output TORNERO files.");
        internal static Option<string> OptFolder = new(aliases: new[] { "--output-directory", "-o" },
          description: "Path to the output directory.");
        internal static Option<string> OptUser = new(aliases: new[] { "--user", "-u" }, description: "Username.");
        internal static Option<string> OptKey = new(aliases: new[] { "--key", "-k" }, description: "Key password.");
        internal static Option<string> OptService = new(aliases: new[] { "--database-service", "-d" },
          description: "Database service.");
        internal static Option<string> OptProject = new(aliases: new[] { "--project", "-p" },
          description: "Project path (using '/' separator).");
        internal static Option<string> OptSampleSets = new(aliases: new[] { "--sample-sets", "-s" },
          description: "List of regular expressions to filter sample sets (using '|' separator).");
        internal static Option<string> OptSampleNames = new(aliases: new[] { "--sample-names", "-n" },
          description: "List of regular expressions to filter sample names (using '|' separator).");
        /// <summary>
        /// The value stays a single string here; Setup's validator checks that every '|' separated
        /// piece is an integer.
        /// </summary>
        internal static Option<string> OptInjections = new(aliases: new[] { "--injections", "-i" },
          description: "List of injection indexes (using '|' separator).");
        internal static Option<string> OptVials = new(aliases: new[] { "--vials", "-v" },
          description: "List of regular expressions to filter vials (using '|' separator).");
        internal static Option<bool> OptCentroid = new(aliases: new[] { "--centroid", "-c" },
          description: "Get centroid MS spectra.");
        internal static Option<string> OptLogFile = new(aliases: new[] { "--log-file", "-l" },
          description: "Path to the log file (for advanced users).");
        internal static Option<string> OptExchangeFile = new(aliases: new[] { "--exchange-file", "-e" },
          description: "Path to the exchange file (for advanced users).");
        internal static Option<bool> OptTest = new(aliases: new[] { "--test" },
          description: "Activate test mode (for advanced users).");
        internal static Option<bool> OptOutputCodes = new(aliases: new[] { "--display-output-codes" },
          description: "Display the output codes");
        internal static Option<bool> OptProductName = new(aliases: new[] { "--product-name" },
          description: "Show the product name.");

        /// <summary>
        /// A null root is ignored and nothing is registered, so every option would then read as
        /// absent.
        /// </summary>
        internal static void Setup(ref RootCommand aRootCommand) {
            if(aRootCommand is null) {
                return;
            }
            // Explicit false defaults let the binders and the handler receive false rather than
            // needing the flag to be typed.
            OptTest.SetDefaultValue(false);
            OptBatch.SetDefaultValue(false);
            OptOverwrite.SetDefaultValue(false);
            OptCentroid.SetDefaultValue(false);
            OptOutputCodes.SetDefaultValue(false);
            // ExactlyOne arity makes an alias given without a following value, such as a bare
            // "-o", a parse error instead of a silent null.
            OptFolder.Arity = ArgumentArity.ExactlyOne;
            OptLogFile.Arity = ArgumentArity.ExactlyOne;
            OptExchangeFile.Arity = ArgumentArity.ExactlyOne;
            OptUser.Arity = ArgumentArity.ExactlyOne;
            OptKey.Arity = ArgumentArity.ExactlyOne;
            OptService.Arity = ArgumentArity.ExactlyOne;
            OptProject.Arity = ArgumentArity.ExactlyOne;
            OptSampleSets.Arity = ArgumentArity.ExactlyOne;
            OptSampleNames.Arity = ArgumentArity.ExactlyOne;
            OptInjections.Arity = ArgumentArity.ExactlyOne;
            OptVials.Arity = ArgumentArity.ExactlyOne;

            // Runs on the batch option's result: when batch is on, both the output directory and
            // the project must be present; an absent string option reads as null, so "-b -o
            // C:\out" without "-p" sets the error.
            OptBatch.AddValidator(result => {
                if(result.GetValueForOption(OptBatch)) {
                    if(result.GetValueForOption(OptFolder) is null ||
                      result.GetValueForOption(OptProject) is null) {
                        result.ErrorMessage = "The options -o and -p are mandatory in batch mode";
                    }
                }
            });

            // First the directory must exist; then writability is probed by creating a randomly
            // named file with a one-byte buffer and DeleteOnClose, so disposing it at the end of
            // the using removes the file again.
            OptFolder.AddValidator(result => {
                if(Directory.Exists(result.GetValueForOption(OptFolder))) {
                    try {
                        using(File.Create(Path.Combine(result.GetValueForOption(OptFolder),
                          Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose)) { }
                    } catch {
                        // Any exception from the probe, whether access denied or an I/O failure,
                        // is reported the same way.
                        result.ErrorMessage = "Output directory is not writable";
                    }
                } else {
                    result.ErrorMessage = "Output directory not found";
                }
            });

            // Splits on '|' and requires each piece to parse as an int: "1|2|3" passes, while
            // "1||3" fails on the empty piece and "1,2" fails as a whole; the first bad piece sets
            // the error and stops the loop.
            OptInjections.AddValidator(result => {
                foreach(string inj in result.GetValueForOption(OptInjections).Split('|')) {
                    if(!int.TryParse(inj, out int _)) {
                        result.ErrorMessage = "List of injections must be a list of integers";
                        return;
                    }
                }
            });

            // The options are added to the root here; their validators only take effect once they
            // are registered.
            aRootCommand.AddOption(OptBatch);
            aRootCommand.AddOption(OptOverwrite);
            aRootCommand.AddOption(OptFolder);
            aRootCommand.AddOption(OptUser);
            aRootCommand.AddOption(OptKey);
            aRootCommand.AddOption(OptService);
            aRootCommand.AddOption(OptProject);
            aRootCommand.AddOption(OptSampleSets);
            aRootCommand.AddOption(OptSampleNames);
            aRootCommand.AddOption(OptInjections);
            aRootCommand.AddOption(OptVials);
            aRootCommand.AddOption(OptCentroid);
            aRootCommand.AddOption(OptLogFile);
            aRootCommand.AddOption(OptExchangeFile);
            aRootCommand.AddOption(OptTest);
            aRootCommand.AddOption(OptOutputCodes);
            aRootCommand.AddOption(OptProductName);
        }

        internal static void ShowProductName() {
            Console.WriteLine("empower2mcds");
        }
        /// <summary>
        /// Prints the meaning of each exit code the program can return; the key is right-aligned to
        /// width 7, so -111 prints as "   -111: Fatal error" and 2 as "      2: Non-critical error
        /// detected.".
        /// </summary>
        internal static void ShowOutputCodes() {
            Dictionary<int, string> d = new() {
                { 2, "Non-critical error detected." },
                { 1, "Canceled" },
                { 0, "No errors" },
                { -1, "Error" },
                { -11, "I/O error" },
                { -111, "Fatal error" }
            };
            foreach(var e in d) {
                Console.WriteLine($"{e.Key,7}: {e.Value}");
            }
        }

        /// <summary>
        /// Groups user, key and service into one OptAuthentication value for the handler; the key
        /// is passed through as typed, and Program replaces it with the output of
        /// Utils_Crypt.EncryptString before building TOptions.
        /// </summary>
        internal class OptAuthenticationBinder : BinderBase<TOptions.OptAuthentication> {
            private readonly Option<string> _nameOption;
            private readonly Option<string> _keyOption;
            private readonly Option<string> _serviceOption;

            public OptAuthenticationBinder(Option<string> name, Option<string> key, Option<string> service) {
                _nameOption = name;
                _keyOption = key;
                _serviceOption = service;
            }

            /// <summary>
            /// Reads each option from the current parse result; an option with no default that was
            /// not given yields null, so any of the three fields may be null.
            /// </summary>
            protected override TOptions.OptAuthentication GetBoundValue(BindingContext bindingContext) {
                var pr = bindingContext.ParseResult;
                return new TOptions.OptAuthentication() {
                    User = pr.GetValueForOption(_nameOption),
                    Key = pr.GetValueForOption(_keyOption),
                    Service = pr.GetValueForOption(_serviceOption)
                };
            }
        }

        /// <summary>
        /// Combines the overwrite flag with the output directory, log file and exchange file paths
        /// into one OptFileSystem value.
        /// </summary>
        internal class OptFileSystemBinder : BinderBase<TOptions.OptFileSystem> {
            private readonly Option<bool> _overwrite;
            private readonly Option<string> _folderOption;
            private readonly Option<string> _logFileOption;
            private readonly Option<string> _exchangeFileOption;

            public OptFileSystemBinder(Option<bool> overwrite, Option<string> folder, Option<string> logFile, Option<string> exchangeFile) {
                _overwrite = overwrite;
                _folderOption = folder;
                _logFileOption = logFile;
                _exchangeFileOption = exchangeFile;
            }

            /// <summary>
            /// Overwrite falls back to its false default when absent, while the three paths stay
            /// null when not supplied.
            /// </summary>
            protected override TOptions.OptFileSystem GetBoundValue(BindingContext bindingContext) {
                var pr = bindingContext.ParseResult;
                return new TOptions.OptFileSystem() {
                    Overwrite = pr.GetValueForOption(_overwrite),
                    Folder = pr.GetValueForOption(_folderOption),
                    LogFile = pr.GetValueForOption(_logFileOption),
                    ExchangeFile = pr.GetValueForOption(_exchangeFileOption)
                };
            }
        }

        /// <summary>
        /// Collects the project path and the four filter lists into one OptEmpowerFilter; the lists
        /// are kept as raw '|' separated strings and are not split here.
        /// </summary>
        internal class OptEmpowerFilterBinder : BinderBase<TOptions.OptEmpowerFilter> {
            private readonly Option<string> _projectOption;
            private readonly Option<string> _sampleSetListOption;
            private readonly Option<string> _sampleNameListOption;
            private readonly Option<string> _injectionListOption;
            private readonly Option<string> _vialListOption;

            public OptEmpowerFilterBinder(Option<string> project, Option<string> sampleSetList, Option<string> sampleNameList, Option<string> injectionList, Option<string> vialList) {
                _projectOption = project;
                _sampleSetListOption = sampleSetList;
                _sampleNameListOption = sampleNameList;
                _injectionListOption = injectionList;
                _vialListOption = vialList;
            }

            /// <summary>
            /// Each value comes straight from the parse result, so omitted filters reach
            /// OptEmpowerFilter as null rather than as empty lists.
            /// </summary>
            protected override TOptions.OptEmpowerFilter GetBoundValue(BindingContext bindingContext) {
                var pr = bindingContext.ParseResult;
                return new TOptions.OptEmpowerFilter() {
                    Project = pr.GetValueForOption(_projectOption),
                    SampleSetList = pr.GetValueForOption(_sampleSetListOption),
                    SampleNameList = pr.GetValueForOption(_sampleNameListOption),
                    InjectionList = pr.GetValueForOption(_injectionListOption),
                    VialList = pr.GetValueForOption(_vialListOption)
                };
            }
        }
    }
}
