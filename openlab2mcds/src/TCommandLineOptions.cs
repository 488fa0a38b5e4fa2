/*
 * Declares the program's command-line options as shared static System.CommandLine options. It also
 * supplies binders that turn a parse result into the grouped OptAuthentication, OptFileSystem and
 * OptOpenlabFilter objects from TOptions. Setup must run on the root command before parsing,
 * because it adds the defaults, arities and validators and then registers the options. The binders
 * and validators read values by passing these same static option instances to the parse result, so
 * every caller works through one shared set of objects. Two small helpers print the product name
 * and the table of exit codes.
 */
using System;
using System.CommandLine;
using System.CommandLine.Binding;
using System.CommandLine.Parsing;
using System.IO;
using static openlab2mcds.TOptions;

namespace openlab2mcds {
    internal class TCommandLineOptions {
        /// <summary>
        /// A boolean flag that Setup defaults to false. When it is set, the validator added in
        /// Setup requires both the output directory and the project options.
        /// </summary>
        internal static Option<bool> OptBatch =
            new(aliases: new string[] { "--batch", "-b" },
                description: "Activate the batch mode.");

        /// <summary>
        /// Setup defaults this flag to false, and OptFileSystemBinder passes it on as the Overwrite
        /// value.
        /// </summary>
        internal static Option<bool> OptOverwrite =
            new(aliases: new string[] { "--overwrite", "-w" },
                description: "Activate overwriting of output TORNERO files.");

        /// <summary>
        /// Takes a single path. The validator in Setup checks at parse time that this directory
        /// exists and accepts a new file.
        /// </summary>
        internal static Option<string> OptFolder =
            new(aliases: new string[] { "--output-directory", "-o" },
                description: "Path to the output directory.");

        /// <summary>
        /// This user option is paired with the key option below by OptAuthenticationBinder.
        /// </summary>
        internal static Option<string> OptUser =
           new(aliases: new string[] { "--user", "-u" },
               description: "Username.");

        internal static Option<string> OptKey =
           new(aliases: new string[] { "--key", "-k" },
               description: "Key password.");

        internal static Option<string> OptProject =
          new(aliases: new string[] { "--project", "-p" },
              description: "Project name");

        /// <summary>
        /// The whole '|'-separated text is kept as one string. Arity ExactlyOne means the option
        /// takes one token, so several folders have to share that one value.
        /// </summary>
        internal static Option<string> OptFolders =
          new(aliases: new string[] { "--folders", "-f" },
              description: "List of folder paths (using '|' separator).");

        internal static Option<string> OptSequences =
          new(aliases: new string[] { "--sequences", "-s" },
              description: "List of sequences (using '|' separator).");

        /// <summary>
        /// OptOpenlabFilterBinder stores this value in InjectionRegexs.
        /// </summary>
        internal static Option<string> OptInjections =
          new(aliases: new string[] { "--injection-filters", "-i" },
              description: "List of regular expressions to filter the injections by name (using '|' separator).");

        internal static Option<string> OptLogFile =
           new(aliases: new string[] { "--log-file", "-l" },
               description: "Path to the log file (for advanced users).");

        internal static Option<string> OptExchangeFile =
           new(aliases: new string[] { "--exchange-file", "-e" },
               description: "Path to the exchange file (for advanced users).");

        /// <summary>
        /// Setup defaults this flag to false.
        /// </summary>
        internal static Option<bool> OptTest =
          new(aliases: new string[] { "--test" },
              description: "Activate test mode (for advanced users).");

        internal static Option<bool> OptOutputCodes =
         new(aliases: new string[] { "--display-output-codes" },
             description: "Display the output codes");

        internal static Option<bool> OptProductName =
         new(aliases: new string[] { "--product-name" },
             description: "Show the product name.");

        /// <summary>
        /// Combines the user and key options into one OptAuthentication. Either field is null when
        /// its option is not given.
        /// </summary>
        internal class OptAuthenticationBinder : BinderBase<OptAuthentication> {
            /// <summary>
            /// Values are looked up by option object, so the constructor must receive the same
            /// instances that Setup registers on the command.
            /// </summary>
            private readonly Option<string> _nameOption;
            private readonly Option<string> _keyOption;

            public OptAuthenticationBinder(Option<string> name, Option<string> key) {
                _nameOption = name;
                _keyOption = key;
            }

            /// <summary>
            /// Builds a new OptAuthentication on each bind, reading both values from the current
            /// parse result.
            /// </summary>
            protected override OptAuthentication GetBoundValue(BindingContext bindingContext) => new() {
                User = bindingContext.ParseResult.GetValueForOption(_nameOption),
                Key = bindingContext.ParseResult.GetValueForOption(_keyOption)
            };
        }

        /// <summary>
        /// Combines the overwrite flag and the three path options into one OptFileSystem.
        /// </summary>
        internal class OptFileSystemBinder : BinderBase<OptFileSystem> {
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
            /// The overwrite flag has a default, so Overwrite reads false when the flag is absent.
            /// The three paths read null when they are not given.
            /// </summary>
            protected override OptFileSystem GetBoundValue(BindingContext bindingContext) => new() {
                Overwrite = bindingContext.ParseResult.GetValueForOption(_overwrite),
                Folder = bindingContext.ParseResult.GetValueForOption(_folderOption),
                LogFile = bindingContext.ParseResult.GetValueForOption(_logFileOption),
                ExchangeFile = bindingContext.ParseResult.GetValueForOption(_exchangeFileOption)
            };
        }

        /// <summary>
        /// Combines project, folder, sequence and injection-filter options. The values stay as raw
        /// '|'-separated strings here.
        /// </summary>
        internal class OptOpenlabFilterBinder : BinderBase<OptOpenlabFilter> {
            private readonly Option<string> _projectOption;
            private readonly Option<string> _folderListOption;
            private readonly Option<string> _sequenceListOption;
            private readonly Option<string> _injectionListOption;

            public OptOpenlabFilterBinder(Option<string> project, Option<string> folderList, Option<string> sequenceList, Option<string> injectionList) {
                _projectOption = project;
                _folderListOption = folderList;
                _sequenceListOption = sequenceList;
                _injectionListOption = injectionList;
            }

            /// <summary>
            /// Each list comes straight from its option's value. A list that is not given binds as
            /// null, not as an empty string.
            /// </summary>
            protected override OptOpenlabFilter GetBoundValue(BindingContext bindingContext) => new() {
                Project = bindingContext.ParseResult.GetValueForOption(_projectOption),
                Folders = bindingContext.ParseResult.GetValueForOption(_folderListOption),
                Sequences = bindingContext.ParseResult.GetValueForOption(_sequenceListOption),
                InjectionRegexs = bindingContext.ParseResult.GetValueForOption(_injectionListOption)
            };
        }

        /// <summary>
        /// Registers every option on the root command, and it has to run before parsing. It sets
        /// defaults and arity, so value-taking options require exactly one value each.
        /// </summary>
        internal static void Setup(ref RootCommand aRootCommand) {
            // A null command is ignored without error.
            if (aRootCommand == null) return;

            // These defaults make the flags read false when they are omitted, rather than
            // depending on the parser's own fallback.
            OptTest.SetDefaultValue(false);
            OptBatch.SetDefaultValue(false);
            OptOverwrite.SetDefaultValue(false);
            OptOutputCodes.SetDefaultValue(false);

            // With ExactlyOne, a flag like "-o" given without a value is a parse error.
            OptFolder.Arity = ArgumentArity.ExactlyOne;
            OptLogFile.Arity = ArgumentArity.ExactlyOne;
            OptExchangeFile.Arity = ArgumentArity.ExactlyOne;
            OptUser.Arity = ArgumentArity.ExactlyOne;
            OptKey.Arity = ArgumentArity.ExactlyOne;
            OptProject.Arity = ArgumentArity.ExactlyOne;
            OptFolders.Arity = ArgumentArity.ExactlyOne;
            OptSequences.Arity = ArgumentArity.ExactlyOne;
            OptInjections.Arity = ArgumentArity.ExactlyOne;

            // Reads the folder and project values from the same parse result. For example, "-b -o
            // out" with no -p sets the batch-mode error, while "-o out" alone passes this check.
            OptBatch.AddValidator(result => {
                if (result.GetValueForOption(OptBatch)) {
                    // The check only tests for null, so either missing option triggers the same
                    // single message.
                    if (result.GetValueForOption(OptFolder) == null ||
                        result.GetValueForOption(OptProject) == null) {
                        result.ErrorMessage = "The options -o and -p are mandatory in batch mode";
                    }
                }
            });

            // The folder check passes only if the directory exists and will accept a new file. The
            // check creates a randomly named one-byte file that is removed when closed.
            OptFolder.AddValidator(result => {
                // The folder value is read once per check. A path that does not exist goes to the
                // not-found branch without any write attempt.
                if (Directory.Exists(result.GetValueForOption(OptFolder))) {
                    // Any exception from creating the probe file becomes the not-writable message,
                    // so the validator itself never throws.
                    try {
                        using FileStream fs = File.Create(Path.Combine(result.GetValueForOption(OptFolder), Path.GetRandomFileName()),
                            1, FileOptions.DeleteOnClose);
                    } catch {
                        result.ErrorMessage = "Output directory is not writable";
                    }
                } else {
                    result.ErrorMessage = "Output directory not found";
                }
            });

            // Every option field is added here, so all fourteen are visible to the parser and can
            // be read by the binders and validators.
            aRootCommand.AddOption(OptBatch);
            aRootCommand.AddOption(OptOverwrite);
            aRootCommand.AddOption(OptFolder);

            aRootCommand.AddOption(OptUser);
            aRootCommand.AddOption(OptKey);

            aRootCommand.AddOption(OptProject);
            aRootCommand.AddOption(OptFolders);
            aRootCommand.AddOption(OptSequences);
            aRootCommand.AddOption(OptInjections);

            aRootCommand.AddOption(OptLogFile);
            aRootCommand.AddOption(OptExchangeFile);
            aRootCommand.AddOption(OptTest);
            aRootCommand.AddOption(OptOutputCodes);
            aRootCommand.AddOption(OptProductName);
        }

        /// <summary>
        /// Prints a fixed name and reads no options.
        /// </summary>
        internal static void ShowProductName() {
            Console.WriteLine("openlab2mcds");
        }

        /// <summary>
        /// Prints the exit codes that the process can return, with the code right-aligned to seven
        /// characters.
        /// </summary>
        internal static void ShowOutputCodes() {
            // The entries are listed from the highest code down to the lowest, covering success
            // (0), cancellation (1), a non-critical error (2) and the three error levels.
            System.Collections.Generic.Dictionary<int, string> lDictionary = new() {
                {2, "Non-critical error detected."},
                {1, "Canceled"},
                {0, "No errors"},
                {-1, "Error"},
                {-11, "I/O error"},
                {-111, "Fatal error"}
            };
            foreach (var lItem in lDictionary) {
                // The ",7" format right-aligns each key in seven characters. For example, -111
                // prints as three spaces then "-111: Fatal error", and 2 prints as six spaces then
                // "2: Non-critical error detected."
                Console.WriteLine($"{lItem.Key,7}: {lItem.Value}");
            }
        }
    }
}
