/*
 * Routes program messages to an NLog file target, the console and, when the window is active,
 * FormMain. Configure must run first, because it installs the target named "log_file" that Prepare
 * in TOpenlabInstance later looks up. Info, Warn and Error decide on window output from this
 * class's own isInteractive flag. ReplaceLine and Interactive read the static TOptions.Interactive
 * flag instead, so the two flags can differ.
 */
using System;
using NLog;
using NLog.Targets;
using NLog.Config;
using System.Reflection;

namespace openlab2mcds
{
    class TLogger
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set separately from TOptions.Interactive; only Info, Warn and Error read it.
        /// </summary>
        internal static bool isInteractive = false;

        internal static void Configure()
        {
            var config = new LoggingConfiguration();
            // Puts the log file under the user's local application data folder. The file is
            // deleted at startup and archived once it grows past 10240000 bytes, with at most 10
            // archives kept.
            var logfile = new FileTarget("log_file") { FileName = "${specialfolder:folder=LocalApplicationData}/Elralix Research S.L/openlab282mcds/Debug.log", DeleteOldFileOnStartup = true, MaxArchiveFiles = 10, ArchiveAboveSize = 10240000 };
            logfile.Layout = @"${longdate}|${message}";
            var logconsole = new ConsoleTarget("log_console");
            logconsole.Layout = @"${message}";

            // The file gets Debug and above and the console only Info and above; Trace is below
            // both rules, so Trace messages reach neither target under this configuration.
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, logfile);
            config.AddRule(LogLevel.Info, LogLevel.Fatal, logconsole);
            NLog.LogManager.Configuration = config;

            HeaderInfo();
        }

        internal static void HeaderInfo(bool aInteractive = false)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            var version = assembly.GetName().Version;
            var info = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
            // In interactive mode the window gets one "Product version" line; otherwise three
            // separate lines go through Info.
            if (aInteractive)
            {
                Interactive($"{info.Product} {version}\n\n");
            }
            else
            {
                Info(assembly.GetName().Name);
                Info($"Version: {version}");
                Info($"Product: {info.Product}");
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
            if (isInteractive)
                FormMain.Instance?.AppendText(aMessage + "\n");

            logger.Info(aMessage);
        }

        internal static void ReplaceLine(string aMessage)
        {
            if (TOptions.Interactive)
                FormMain.Instance?.ReplaceLastLine(aMessage);
            else
                Console.Write("\r" + aMessage);
        }

        internal static void Interactive(string aMessage)
        {
            if (TOptions.Interactive)
                FormMain.Instance?.AppendText(aMessage);
        }


        internal static void Warn(string aMessage)
        {
            if (isInteractive)
                FormMain.Instance?.AppendText("\n [!] " + aMessage + "\n\n");

            logger.Warn(aMessage);
        }

        internal static void Error(string aMessage)
        {
            if (isInteractive)
                FormMain.Instance?.AppendText("\n [X] " + aMessage + "\n\n");

            logger.Error(aMessage);
        }
    }
}
