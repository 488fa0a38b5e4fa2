/*
 * Sends program messages to NLog, with a file target for Debug and above and a console target for
 * Info and above. Info, Warn and Error are also copied into the main form's text when
 * isInteractive is set. Configure must run before anything is logged so that the targets exist,
 * and it ends by writing the assembly header.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Reflection;


namespace openlab2mcds 
{
	internal class TLogger 
	{
		internal static void Configure() 
		{
			LoggingConfiguration config = new NLog.Config.LoggingConfiguration();

			// The target name "log_file" is looked up later when the log is redirected, so
			// renaming it breaks that lookup. ArchiveAboveSize works out to 10,240,000 bytes, and
			// at most ten archives are kept.
			FileTarget file = new NLog.Targets.FileTarget("log_file") 
			{
				Layout = "${longdate}|${message}",
				FileName = "${specialfolder:folder=LocalApplicationData}/Elralix Research S.L/openlab2mcds/Debug.log",
				DeleteOldFileOnStartup = true,
				MaxArchiveFiles = 10,
				ArchiveAboveSize = 1024000 * 10,
			};

			ConsoleTarget console = new NLog.Targets.ConsoleTarget("log_console") 
			{
				Layout = "${message}" 
			};

			config.AddRule(NLog.LogLevel.Debug, NLog.LogLevel.Fatal, file, "*");
			config.AddRule(NLog.LogLevel.Info, NLog.LogLevel.Fatal, console, "*");

			NLog.LogManager.Configuration = config;

			// Called after the configuration is assigned so that the header lines reach both
			// targets.
			HeaderInfo();
		}


		/// <summary>
		/// With aInteractive true, the product and version go only to the form, as one line
		/// followed by a blank line. Otherwise three Info lines are logged.
		/// </summary>
		internal static void HeaderInfo(bool aInteractive = false) 
		{
			var assembly = Assembly.GetExecutingAssembly();
			var version = assembly.GetName().Version;
			var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
			if (aInteractive) 
			{
				Interactive($"{product.Product} {version}\n\n");
            }
			else 
			{
				Info($"{assembly.GetName().Name}");
				Info($"Version: {version}");
				Info($"Product: {product.Product}");
			}

		}


		internal static void Trace(string aMessage) 
		{
			logger.Trace(aMessage);
		}

		internal static void Debug(string aMessage) 
		{
			logger.Debug(aMessage);
		}

		internal static void Info(string aMessage)
		{
			// isInteractive is copied from TOptions.Interactive by the entry point after
			// Configure, so messages logged before that are not mirrored to the form.
			if (isInteractive)
				FormMain.Instance?.AppendText(aMessage + "\n");
			logger.Info(aMessage);
		}


		/// <summary>
		/// Outside interactive mode the carriage return moves the console cursor back, so the
		/// message overwrites the current line. Nothing here reaches the NLog targets.
		/// </summary>
		internal static void ReplaceLine(string aMessage) 
		{
			if (TOptions.Interactive)
				FormMain.Instance?.ReplaceLastLine(aMessage);
            else 
				Console.Write($"\r{aMessage}");
		}


		internal static void Interactive(string aMessage)
		{
			if (TOptions.Interactive)
				FormMain.Instance?.AppendText(aMessage);
        }

		internal static void Warn(string aMessage)
		{
			if (isInteractive)
				FormMain.Instance?.AppendText($"\n [!] {aMessage}\n\n");
			logger.Warn(aMessage);
		}


		internal static void Error(string aMessage) 
		{
			if (isInteractive)
				FormMain.Instance?.AppendText($"\n [X] {aMessage}\n\n");
			logger.Error(aMessage);
		}

		private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
		internal static bool isInteractive = false;
	}
}
