/*
 * Wraps an NLog logger with a file target for Debug and above and a console target for Info and
 * above, and mirrors messages into the progress window during interactive runs. Messages go to the
 * FormDisplay instance when it exists. Before that, warnings and errors fall back to a message
 * box, while Info and Interactive text is not shown in any window. Configure replaces the whole
 * NLog configuration, so it must run before anything logs. TChromeleonInstance later looks up the
 * file target by the name "log_file" to redirect it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using Console = System.Console;

namespace chromeleon2mcds
{
	internal class TLogger
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		internal static void Configure()
		{
			var wConfig = new LoggingConfiguration();
			
			// The old file is deleted at each start, and output is archived above 10,240,000
			// bytes, keeping up to 10 archives.
			var wLogFile = new FileTarget("log_file")
			{
				FileName       = @"${specialfolder:folder=LocalApplicationData}/Elralix Research S.L/chromeleon2mcds/Debug.log",
				Layout         = @"${longdate}|${message}",
				DeleteOldFileOnStartup = true,
				MaxArchiveFiles = 10,
				ArchiveAboveSize = 10240000
			};
			var wLogConsole = new ConsoleTarget("log_console") {Layout = @"${message}"};
			
			wConfig.AddRule(LogLevel.Debug, LogLevel.Fatal, wLogFile);
			wConfig.AddRule(LogLevel.Info, LogLevel.Fatal, wLogConsole);
			
			LogManager.Configuration = wConfig;

			HeaderInfo();
		}
		
		internal static void HeaderInfo(bool aInteractive = false)
		{
			var wAssembly = Assembly.GetExecutingAssembly();
			var wVersion = wAssembly.GetName().Version;
			var wProduct = (AssemblyProductAttribute) Attribute.GetCustomAttribute(wAssembly, typeof(AssemblyProductAttribute));

			if (aInteractive)
			{
				Interactive(wProduct.Product + " " + wVersion + "\n\n");
			}
			else
			{
				Info(wAssembly.GetName().Name);
				
				Info($"Version: {wVersion}");
				Info("Product: " + wProduct.Product);
			}
		}

		/// <summary>
		/// Trace is below the minimum level of both rules, so with this configuration these
		/// messages, including all TTiming output, are not written.
		/// </summary>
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
			if (TOptions.Interactive)
			{
				if (FormDisplay.Instance != null) 
				{
					FormDisplay.Instance.AppendText(aMessage + "\n");
				}
			}
			logger.Info(aMessage);
		}

		/// <summary>
		/// Console output starts and ends with a carriage return so the next call overwrites the
		/// same line. Nothing goes to NLog.
		/// </summary>
		internal static void ReplaceLine(string aMessage)
		{ 
			if (TOptions.Interactive)
			{
				if (FormDisplay.Instance != null)
				{
					FormDisplay.Instance.ReplaceLastLine(aMessage);
				}
			}
			else
			{
				Console.Write("\r" + aMessage + "\r");
			}
		}

		/// <summary>
		/// Writes only to the progress window; nothing is logged.
		/// </summary>
		internal static void Interactive(string aMessage)
		{
			if (TOptions.Interactive)
			{
				if (FormDisplay.Instance != null) 
				{
					FormDisplay.Instance.AppendText(aMessage);
				}
			}
		}
		
		internal static void Warn(string aMessage)
		{
			if (TOptions.Interactive)
			{
				if (FormDisplay.Instance != null) 
				{
					FormDisplay.Instance.AppendText("\n [!] " + aMessage + "\n\n");
				}
				else
				{
					MessageBox.Show(aMessage);
				}
			}
			logger.Warn(aMessage);
		}

		internal static void Error(string aMessage)
		{
			if (TOptions.Interactive)
			{
				if (FormDisplay.Instance != null) 
				{
					FormDisplay.Instance.AppendText("\n [X] " + aMessage + "\n");
				}
				else
				{
					MessageBox.Show(aMessage);
				}
			}
			logger.Error(aMessage);
		}
		
	}
}
