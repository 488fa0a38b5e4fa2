/*
 * A static logging wrapper over one NLog logger. Configure must run first: it creates the file
 * target named log_file, which Prepare later redirects, and a console target, then logs the
 * assembly header. Info, Warn and Error also copy their text to the main form when
 * TOptions.Interactive is set and a form instance exists. Interactive and ReplaceLine only write
 * to the screen and not to the log. Trace and Debug go to NLog alone.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Reflection;
using System.Windows.Forms;

namespace empower2mcds
{
    class TLogger
    {
        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The file target takes Debug and above; the log is deleted at startup, archived once it
        /// passes about 10 MB, and at most 10 archives are kept. Trace is below both rules, so
        /// Trace messages are not written under this configuration.
        /// </summary>
        internal static void Configure()
        {
            var config = new NLog.Config.LoggingConfiguration();

            // Targets where to log to: File and Console
            var logfile = new NLog.Targets.FileTarget("log_file")
            { 
                FileName = "${specialfolder:folder=LocalApplicationData}/Elralix Research S.L/empower2mcds/Debug.log",
                DeleteOldFileOnStartup = true,
                MaxArchiveFiles = 10,
                ArchiveAboveSize = 10240000,
                Layout = "${longdate}|${message}"
            };
            var logconsole = new NLog.Targets.ConsoleTarget("log_console") { Layout = "${message}" };

            // Rules for mapping loggers to targets            
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, logfile, "*");
            // The console only gets Info and above, so Debug lines appear only in the file.
            config.AddRule(LogLevel.Info, LogLevel.Fatal, logconsole, "*");

            // Apply config           
            NLog.LogManager.Configuration = config;
            // Logged with Debug, so the header goes to the file only.
            HeaderInfo(false);
        }

        internal static void HeaderInfo(bool aInteractive=false)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.Version version = assembly.GetName().Version;
            AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));

            if (aInteractive)
            {
                Interactive(string.Format("{0} {1}\n\n", product.Product, version));
            }
            else
            {
                Debug(assembly.GetName().Name);
                Debug(string.Format("Version: {0}", version));
                Debug("Product: " + product.Product);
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
            // The null-conditional call skips the form when no instance exists, but the message is
            // still logged.
            if (TOptions.Interactive)
            {
                FormMain.Instance?.AppendText(aMessage + "\n");
            }

            logger.Info(aMessage);
        }

        internal static void ReplaceLine(string aMessage)
        {
            if (TOptions.Interactive)
            {
                FormMain.Instance?.ReplaceLastLine(aMessage);
            }
            else
            {
                // The carriage returns before and after the text return the cursor to the start of
                // the line, so the next write overwrites this one; the message is not logged.
                Console.Write("\r" + aMessage + "\r");
            }
        }

        /// <summary>
        /// Writes the text as given, with no added newline, and only in interactive mode; nothing
        /// goes to the log or the console.
        /// </summary>
        internal static void Interactive(string aMessage)
        {
            if (TOptions.Interactive)
            {
                FormMain.Instance?.AppendText(aMessage);
            }
        }

        internal static void Warn(string aMessage)
        {
            if (TOptions.Interactive)
            {
                FormMain.Instance?.AppendText(" [!] " + aMessage + "\n");
            }

            logger.Warn(aMessage);
        }

        internal static void Error(string aMessage)
        {
            if (TOptions.Interactive)
            {
                FormMain.Instance?.AppendText("\n [X] " + aMessage + "\n\n");
            }

            logger.Error(aMessage);
        }
    }
}
