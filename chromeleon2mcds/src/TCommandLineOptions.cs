/*
 * Declares the command-line options of chromeleon2mcds, registers them with their validators on a
 * root command, prints the product name or the result-code table, and turns a parse result into
 * the option bags of TOptions. Setup must run on the root command before parsing, because it sets
 * defaults, arities and validators on the shared static Option instances. The three binders are
 * built from those same instances and read their values out of the BindingContext when the handler
 * runs. String options that were not given bind as null, and TOptions later replaces these with
 * empty strings.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.Binding;
using System.CommandLine.Parsing;
using System.IO;
using static chromeleon2mcds.TOptions;

namespace chromeleon2mcds
{
  internal class TCommandLineOptions
  {
    /// <summary>
    /// Setup, the validators and the binders all share these static Option instances, so a binder
    /// finds a value only when it is constructed with these same objects.
    /// </summary>
    internal static Option<bool> OptBatch = new Option<bool>(
      new string[] {"--batch", "-b"},
      "Activate the batch mode.");

    internal static Option<bool> OptOverwrite = new Option<bool>(
      new string[] {"--overwrite", "-w"},
      "Activate overwriting of output TORNERO files.");

    internal static Option<string> OptDirectory = new Option<string>(
      new string[] {"--output-directory", "-o"},
      "Path to the output directory.");
      
    internal static Option<string> OptUsername = new Option<string>(
      new string[] {"--user", "-u"},
      "Username.");

    internal static Option<string> OptKey = new Option<string>(
      new string[] {"--key", "-k"},
      "Key password.");
      
    internal static Option<string> OptDataVault = new Option<string>(
      new string[] {"--data-vault", "-d"},
      "Chromeleon Data Vault.");

    /// <summary>
    /// The single value holds several data tree paths joined by '|', and TOptions splits it into a
    /// list.
    /// </summary>
    internal static Option<string> OptChromeleonPaths = new Option<string>(
      new string[] {"--data-tree-paths", "-t"},
      "List of Chromeleon data tree paths to folders or sequences (using '|' separator).");

    internal static Option<string> OptInjectionFilters = new Option<string>(
      new string[] {"--injection-filters", "-i"},
      "List of regular expressions to filter the injections by name (using '|' separator).");

    internal static Option<string> OptLogFile= new Option<string>(
      new string[] {"--log-file", "-l"},
      "Path to the log file (for advanced users).");

    internal static Option<string> OptExchangeFile = new Option<string>(
      new string[] {"--exchange-file", "-e"},
      "Path to the exchange file (for advanced users).");

    internal static Option<bool> OptTest = new Option<bool>(
      new string[] {"--test"},
      "Activate test mode (for advanced users).");

    internal static Option<bool> OptOutputCodes = new Option<bool>(
      new string[] {"--display-output-codes"},
      "Display the output codes");

    internal static Option<bool> OptProductName = new Option<bool>(
      new string[] {"--product-name"},
      "Show the product name.");

    /// <summary>
    /// A null aRootCommand returns at once, so no option is registered and no validator is
    /// attached.
    /// </summary>
    internal static void Setup(
      ref System.CommandLine.RootCommand aRootCommand)
    {
      if (aRootCommand == null) { return; };

      // Setup the command line options.

      OptTest.SetDefaultValue(false);
      // These flags default to false, so an absent flag binds as off.
      OptBatch.SetDefaultValue(false);
      OptOverwrite.SetDefaultValue(false);
      OptOutputCodes.SetDefaultValue(false);

      // With ExactlyOne arity, each of these string options takes one token when present, so
      // giving '-o' with no value is a parse error.
      OptDirectory.Arity = ArgumentArity.ExactlyOne;
      OptLogFile.Arity = ArgumentArity.ExactlyOne;
      OptExchangeFile.Arity = ArgumentArity.ExactlyOne;

      OptUsername.Arity = ArgumentArity.ExactlyOne;
      OptKey.Arity = ArgumentArity.ExactlyOne;
      OptDataVault.Arity = ArgumentArity.ExactlyOne;

      OptChromeleonPaths.Arity = ArgumentArity.ExactlyOne;
      OptInjectionFilters.Arity = ArgumentArity.ExactlyOne;

      // Check input values

      OptBatch.AddValidator((OptionResult result) =>
      {
        // In batch mode, a missing -o, or a missing or empty -d, sets the error message on the -b
        // result, and that fails the parse.
        if (result.GetValueForOption(OptBatch) == true)
        {
          if (result.GetValueForOption(OptDirectory) == null
            || string.IsNullOrEmpty(result.GetValueForOption(OptDataVault)))
          {
            result.ErrorMessage =
              "The options -o and -d are mandatory in batch mode";
          }
        }
      });

      OptDirectory.AddValidator((OptionResult result) =>
      {
        // A directory that does not exist fails with 'not found'. One that exists must also accept
        // a probe file.
        if (Directory.Exists(result.GetValueForOption(OptDirectory)))
        {
          try
          {
            // The probe gets a random name and a 1-byte buffer. DeleteOnClose removes it when the
            // using block disposes it, so a successful check leaves no file behind. Any exception
            // while creating it is reported as not writable.
            using (File.Create(Path.Combine(result.GetValueForOption(OptDirectory),
              Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
            { }
            ;
          }
          catch
          {
            result.ErrorMessage = "Output directory is not writable";
          }
        }
        else
        {
          result.ErrorMessage = "Output directory not found";
        }
      });

      aRootCommand.AddOption(OptBatch);
      aRootCommand.AddOption(OptOverwrite);
      aRootCommand.AddOption(OptDirectory);
      aRootCommand.AddOption(OptUsername);
      aRootCommand.AddOption(OptKey);
      aRootCommand.AddOption(OptDataVault);
      aRootCommand.AddOption(OptChromeleonPaths);
      aRootCommand.AddOption(OptInjectionFilters);
      aRootCommand.AddOption(OptLogFile);
      aRootCommand.AddOption(OptExchangeFile);
      aRootCommand.AddOption(OptTest);
      aRootCommand.AddOption(OptOutputCodes);
      aRootCommand.AddOption(OptProductName);
    }
    
    /// <summary>
    /// Writes the fixed product name to standard output.
    /// </summary>
    internal static void ShowProductName()
    {
      Console.WriteLine("chromeleon2mcds");
    }
    
    internal static void ShowOutputCodes()
    {
      // Maps the integer value of each EResult member to a short description. Add throws
      // ArgumentException if two members share the same integer value.
      Dictionary<int, string> lKeyVal = new Dictionary<int, string>();
      lKeyVal.Add((int) EResult.NonCriticalError, "Non-critical error detected.");
      lKeyVal.Add((int) EResult.Canceled, "Canceled");
      lKeyVal.Add((int) EResult.NoError, "No errors");
      lKeyVal.Add((int) EResult.Error, "Error");
      lKeyVal.Add((int) EResult.IoError, "I/O error");
      lKeyVal.Add((int) EResult.FatalError, "Fatal error");
      
      foreach (KeyValuePair<int, string> lPair in lKeyVal)
      {
        // The code is right-aligned in a 7-character field, so a value of 2 would print as six
        // spaces, then '2: ' and the text.
        Console.WriteLine($"{lPair.Key,7}: {lPair.Value}");
      }
    }

    /// <summary>
    /// Bundles --user and --key into one OptAuthentication. Either field is null when its option
    /// was not given.
    /// </summary>
    internal class OptAuthenticationBinder : BinderBase<OptAuthentication>
    {
      private readonly Option<string> _nameOption;
      private readonly Option<string> _keyOption;

      public OptAuthenticationBinder(
        Option<string> name,
        Option<string> key)
      {
        _nameOption = name;
        _keyOption = key;
      }

      protected override OptAuthentication GetBoundValue(
        BindingContext bindingContext) =>
        new OptAuthentication
        {
          UserName = bindingContext.ParseResult.GetValueForOption(_nameOption),
          Password = bindingContext.ParseResult.GetValueForOption(_keyOption)
        };
    }

    /// <summary>
    /// Bundles the overwrite flag, output folder, log file and exchange file into one OptFileSystem
    /// for each invocation.
    /// </summary>
    internal class OptFileSystemBinder : BinderBase<OptFileSystem>
    {
      private readonly Option<bool> _overwrite;
      private readonly Option<string> _folderOption;
      private readonly Option<string> _logFileOption;
      private readonly Option<string> _exchangeFileOption;

      public OptFileSystemBinder(
        Option<bool> overwrite,
        Option<string> folder,
        Option<string> logFile,
        Option<string> exchangeFile)
      {
        _overwrite = overwrite;
        _folderOption = folder;
        _logFileOption = logFile;
        _exchangeFileOption = exchangeFile;
      }

      protected override OptFileSystem GetBoundValue(
        BindingContext bindingContext) =>
        new OptFileSystem
        {
          Overwrite = bindingContext.ParseResult.GetValueForOption(_overwrite),
          Folder = bindingContext.ParseResult.GetValueForOption(_folderOption),
          LogFile = bindingContext.ParseResult.GetValueForOption(_logFileOption),
          ExchangeFile = bindingContext.ParseResult.GetValueForOption(_exchangeFileOption)
        };
    }

    /// <summary>
    /// Bundles the Data Vault with the raw '|'-joined path and filter strings. TOptions does the
    /// splitting, not this binder.
    /// </summary>
    internal class OptChromeleonFilterBinder : BinderBase<OptChromeleonFilter>
    {
      private readonly Option<string> _dataVault;
      private readonly Option<string> _paths;
      private readonly Option<string> _injectionFilters;

      public OptChromeleonFilterBinder(
        Option<string> dataVault,
        Option<string> paths,
        Option<string> injectionFilters)
      {
        _dataVault = dataVault;
        _paths = paths;
        _injectionFilters = injectionFilters;
      }

      protected override OptChromeleonFilter GetBoundValue(
        BindingContext bindingContext) =>
        new OptChromeleonFilter
        {
          DataVault = bindingContext.ParseResult.GetValueForOption(_dataVault),
          Paths = bindingContext.ParseResult.GetValueForOption(_paths),
          InjectionFilters = bindingContext.ParseResult.GetValueForOption(_injectionFilters)
        };
    }
  }
}
