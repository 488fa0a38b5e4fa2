/*
 * Runs one export: it checks the parsed options, optionally moves the file log, builds the project
 * tree and the list of injection ids, then passes both with run metadata to the dataset export and
 * writes the exchange file. In interactive mode a selection dialog supplies the tree, the options
 * and the ids; otherwise the tree comes from a login with the service and credentials, and
 * GetInjections fills the ids by logging in to the selected project and filtering its injections
 * locally. InjectionsIds is shared state: it is written during the build step and read afterwards
 * by the export and by GetTorneroEmpowerMetadata. Run returns 0 for a test-only run, 1 when the
 * dialog is canceled, and -1, -11 or -111 for failures, depending on where they occur.
 */
using MillenniumToolkit;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace empower2mcds
{
    class TEmpowerInstance
    {
        /// <summary>
        /// Can be replaced by the dialog's copy in interactive mode, so every step after the build
        /// reads the user's choices rather than the options passed in.
        /// </summary>
        private TOptions Options;
        /// <summary>
        /// Written by GetInjections or taken from the dialog, then read by the export and the
        /// metadata; internal, so other classes can also read or replace it.
        /// </summary>
        internal List<int> InjectionsIds;

        /// <summary>
        /// The id list starts empty, so the metadata and the export can read it even when no filter
        /// step ran.
        /// </summary>
        internal TEmpowerInstance(TOptions aOptions)
        {
            Options = aOptions;
            InjectionsIds = new List<int>();
        }

        /// <summary>
        /// Points the NLog file target named log_file, which TLogger.Configure creates, at
        /// Options.LogFilename. If there is no configuration, no such target, or the target is not
        /// a FileTarget, the exception is caught and only a warning is logged, so logging goes on
        /// to the previous file.
        /// </summary>
        private void Prepare()
        {
            // --------------------------------------------
            // Redirect LogFile
            // --------------------------------------------
            if (!string.IsNullOrEmpty(Options.LogFilename))
            {
                // This line is written before the switch, so it ends up in the previous log file,
                // not the new one.
                TLogger.Debug("Redirect LOG to '" + Options.LogFilename + "'");
                try
                {
                    // Get Current Configuration
                    LoggingConfiguration config = LogManager.Configuration;

                    // Modify Current Configuration
                    var target = (FileTarget)config.FindTargetByName("log_file");
                    // Changing FileName alone is not enough; the reconfigure call below makes
                    // loggers that already exist, such as the static one in TLogger, use the new
                    // file.
                    target.FileName = Options.LogFilename;

                    // Apply config           
                    LogManager.ReconfigExistingLoggers();
                }
                catch
                {
                    TLogger.Warn("Redirection of LOG failed");
                }
            }

        }

        /// <summary>
        /// Each early exit returns its own code: a test-only run returns 0 before logging is
        /// redirected or any option error is reported, option errors return -1 before any
        /// connection, and the result of the export step comes from the mapping in its catch
        /// blocks.
        /// </summary>
        internal int Run()
        {
            // --------------------------------------------
            // Finish if only testing
            // --------------------------------------------
            if (Options.IsOnlyTest)
            {
                return 0;
            }

            // --------------------------------------------
            // One-time preparation
            // --------------------------------------------
            Prepare();

            // --------------------------------------------
            // Project details
            // --------------------------------------------
            Tornero.TProject projectTree;
            // Errors collected while parsing options are all logged before the run stops, so the
            // user sees every problem at once rather than only the first.
            if (Options.ErrorMessages.Count > 0)
            {
                foreach (string s in Options.ErrorMessages)
                {
                    TLogger.Error(s);
                }

                return -1;
            }

            // Starts empty, so a dialog result other than OK or Cancel leaves the tree empty and
            // the current options in place.
            projectTree = new Tornero.TProject();
            try
            {
                string errorMessage = "";

                // --------------------------------------------
                // Build
                // --------------------------------------------
                if (TOptions.Interactive)
                {
                    // The dialog receives the current options and, only on OK, returns the tree,
                    // possibly changed options and the selected injection ids, which replace the
                    // instance's own.
                    FormSelection formSelection = new FormSelection(Options);
                    formSelection.ShowDialog();
                    if (formSelection.DialogResult == DialogResult.OK)
                    {
                        projectTree = formSelection.ProjectTree;
                        Options = formSelection.Options;
                        InjectionsIds = formSelection.InjectionsIds;
                    }
                    else if (formSelection.DialogResult == DialogResult.Cancel)
                    {
                        TLogger.Info("Process canceled");
                        return 1;
                    }
                }
                else
                {
                    // An empty tree after this call means the login failed or no project names
                    // were returned; in both cases errorMessage holds the reason that is logged.
                    errorMessage = ProjectNames(Options.Service, Options.UserName, Options.Password, ref projectTree);
                    if (projectTree.Count == 0)
                    {
                        TLogger.Error(errorMessage);
                        return -1;
                    }

                    // Any exception from here, including a failed fetch, an invalid filter pattern
                    // or filters that match nothing, is caught below, logged with the "Login
                    // failed" prefix and returns -1.
                    GetInjections();
                }
            }
            catch (Exception e)
            {
                TLogger.Error("Login failed: " + e.Message);
                return -1;
            }

            TLogger.Info("Starting export to TORNERO format");
            TLogger.Interactive("\n");

            int processResult = 0;
            try
            {
                if (Options.FolderPath.Length > 0)
                {
                    // The joined path is empty only when the list has no parts or a single empty
                    // part; ["", ""] joins to "/" and passes this check.
                    if (string.Join("/", Options.SelectedProjectPath).Length == 0)
                    {
                        TLogger.Info("Null project path");
                        processResult = -1;
                    } else
                    {
                        // Creates the folder if it is missing and checks that it can be written; a
                        // failure arrives as an IOException and is mapped to -11 below.
                        TFileSystem.SetupDirectory(Options.FolderPath);

                        // A static field, so the centroid choice holds for every channel until the
                        // field is set again.
                        Tornero.TChannel.getCentroidData = Options.IsCentroidOption;
                        List<string> processedList = new List<string>();

                        // An empty id list is passed as it is, and processedList is filled with
                        // output paths: .tornero files together with directory entries.
                        processResult = Tornero.TDataSet.Process(projectTree, this.InjectionsIds, Options, GetTorneroEmpowerMetadata(), ref processedList);
                        // Only .tornero entries count here; a list holding nothing but directories
                        // still means no injection was exported.
                        if (processedList.Where(x => x.EndsWith(".tornero")).ToList().Count == 0)
                        {
                            throw new ApplicationException("No injections were actually processed");
                        }

                        // Generetate list of tornero and directories files i exchange.json file
                        TExchange.GenerateExchangeFile(Options.ExchangeFile, Options.FolderPath, processedList);
                    }

                }
                else
                {
                    TLogger.Info("Undefined output directory");
                    processResult = -1;
                }
            }
            catch (ApplicationException e)
            {
                // Covers the empty path check's siblings: no exported injection, or an
                // ApplicationException raised during export.
                TLogger.Error(e.Message);
                processResult = -1;
            }
            catch (System.IO.IOException e)
            {
                // Includes folder setup failures, which SetupDirectory always wraps in
                // IOException.
                TLogger.Error(e.Message);
                processResult = -11;
            }
            catch (Exception e)
            {
                // Any other failure; the three codes let a caller tell the cause apart from the
                // exit value alone.
                TLogger.Error(e.Message);
                processResult = -111;
            }

            return processResult;
        }

        /// <summary>
        /// Builds the name and value pairs that describe the run. Lists are joined with "|", so
        /// injections [3, 5] become "3|5" and an empty list becomes "". The flags are passed as
        /// booleans, not text.
        /// </summary>
        private List<Tornero.TMetadata> GetTorneroEmpowerMetadata()
        {
            List<Tornero.TMetadata> metadata = new List<Tornero.TMetadata>();
            // DateTime.ToString uses the current culture's format and adds no time zone marker,
            // although the value is UTC.
            Tornero.TBase.AddMetadata(ref metadata, "UTCDateTime", DateTime.UtcNow.ToString(), false);
            Tornero.TBase.AddMetadata(ref metadata, "Interactive", TOptions.Interactive, false);
            Tornero.TBase.AddMetadata(ref metadata, "OutputFolder", Options.FolderPath, false);
            Tornero.TBase.AddMetadata(ref metadata, "Username", Options.UserName, false);
            Tornero.TBase.AddMetadata(ref metadata, "Service", Options.Service, false);
            // Joined with backslashes, the same form GetInjections uses to open the session; ["A",
            // "B"] gives "A\B".
            Tornero.TBase.AddMetadata(ref metadata, "ProjectName", string.Join(@"\", Options.SelectedProjectPath), false);
            Tornero.TBase.AddMetadata(ref metadata, "SampleNames", string.Join("|", Options.SampleNameInputList.Select(i => i.ToString()).ToList()), false);
            Tornero.TBase.AddMetadata(ref metadata, "SampleSetNames", string.Join("|", Options.SampleSetNameInputList.Select(i => i.ToString()).ToList()), false);
            Tornero.TBase.AddMetadata(ref metadata, "Injections", string.Join("|", Options.InjectionInputList.Select(i => i.ToString()).ToList()), false);
            Tornero.TBase.AddMetadata(ref metadata, "Vials", string.Join("|", Options.VialInputList.Select(i => i.ToString()).ToList()), false);
            // Read after the build step, so it holds the dialog's selection or GetInjections'
            // result.
            Tornero.TBase.AddMetadata(ref metadata, "InjectionsIds", string.Join("|", this.InjectionsIds.Select(i => i.ToString()).ToList()), false);
            Tornero.TBase.AddMetadata(ref metadata, "GetCentroidOption", Options.IsCentroidOption, false);

            return metadata;
        }

        /// <summary>
        /// Fills InjectionsIds with the ids of matching injections, sorted ascending. With no
        /// filter at all the list stays empty and nothing is fetched; filters that match no
        /// injection throw, since an empty list stands for the whole project.
        /// </summary>
        private void GetInjections()
        {
            // Cleared first, so a second call does not append to ids from an earlier one.
            this.InjectionsIds.Clear();

            // Early exit
            if (Options.SampleNameInputList.Count == 0 && Options.SampleSetNameInputList.Count == 0 && Options.VialInputList.Count == 0 && Options.InjectionInputList.Count == 0)
            {
                return;
            }

            // Opens its own session on the selected project path, separate from the one
            // ProjectNames used; it is disposed when the block ends.
            using (var session = new TEmpowerSession(string.Join(@"\", Options.SelectedProjectPath), this.Options))
            {
                // When login fails, the error is only logged and the method returns with the list
                // empty, as when no filter is given.
                if (session.IsLogged)
                {
                    // Fetch injections
                    var viewer = new InjectionViewer { Criteria = mtkCriteria.mtkSearch };
                    // The only server-side condition is InjectionId greater than or equal to 0;
                    // all filtering by sample, sample set, vial and injection number is done below
                    // on the fetched list.
                    var criteria = viewer.SearchFields;
                    var criterium = new SearchField()
                    {
                        Operator = mtkOperator.mtkGTE,
                        Condition = "0",
                        Name = "InjectionId",
                        Type = mtkFieldType.mtkInjection
                    };

                    criteria.Add(criterium);
                    Injections injections = null;

                    // Two retries give three attempts, numAttempt 2, 1 and 0, with a one-second
                    // pause after each of the first two failures and none after the last.
                    int numRetries = 2;
                    for (int numAttempt=numRetries; numAttempt >= 0; numAttempt--)
                    {
                        try
                        {
                            injections = viewer.Fetch();
                            break;
                        }
                        catch (Exception e)
                        {
                            TLogger.Error(e.Message);
                            if (numAttempt > 0)
                            {
                                TLogger.Warn("Trying to repeat fetch");
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                    }

                    // Still null only if all three attempts threw; this generic exception is
                    // caught in Run.
                    if (injections == null)
                    {
                        throw new Exception("Failed fetch");
                    }

                    TLogger.Trace(string.Format("Injections in project: {0}", injections.Count));

                    foreach (Injection inj in injections)
                    {
                        // An injection that fails for any reason, including reading its id, is
                        // skipped silently; an invalid filter pattern ends the run.
                        try
                        {
                            string sampleName, sampleSetName, vial;
                            sampleName = "";
                            sampleSetName = "";
                            vial = "";
                            try { sampleName = inj.Get("SampleName"); } catch { }
                            try { sampleSetName = inj.Get("SampleSetName"); } catch { }
                            try { vial = inj.Get("Vial"); } catch { }
                            int injection = 0;
                            // Stays 0 when the field can't be read, which turns off the injection
                            // number filter for this injection.
                            try { injection = inj.Get("Injection"); } catch { }

                            // Each flag starts true, so a filter only applies when its list is
                            // non-empty and the value was read; an injection with an empty sample
                            // name passes the sample name filter whatever its patterns are.
                            bool sampleOk = true;
                            bool sampleSetOk = true;
                            bool vialOk = true;
                            bool injectionOk = true;

                            if (!string.IsNullOrEmpty(sampleSetName) && Options.SampleSetNameInputList.Count > 0)
                            {
                                sampleSetOk = false;
                                foreach (string pattern in Options.SampleSetNameInputList)
                                {
                                    // Filters are regular expressions matched anywhere in the
                                    // value, so "A1" also matches "A10". An invalid pattern
                                    // throws.
                                    Regex r = new Regex(pattern, RegexOptions.Compiled);
                                    if (r.Matches(sampleSetName).Count > 0)
                                    {
                                        sampleSetOk = true;
                                        break;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(sampleName) && Options.SampleNameInputList.Count > 0)
                            {
                                sampleOk = false;
                                foreach (string pattern in Options.SampleNameInputList)
                                {
                                    Regex r = new Regex(pattern, RegexOptions.Compiled);
                                    if (r.Matches(sampleName).Count > 0)
                                    {
                                        sampleOk = true;
                                        break;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(vial) && Options.VialInputList.Count > 0)
                            {
                                vialOk = false;
                                foreach (string pattern in Options.VialInputList)
                                {
                                    Regex r = new Regex(pattern, RegexOptions.Compiled);
                                    if (r.Matches(vial).Count > 0)
                                    {
                                        vialOk = true;
                                        break;
                                    }
                                }
                            }

                            // Injection numbers are compared exactly, unlike the name patterns:
                            // with filter [1, 2], injection 2 is kept, 3 is dropped, and one whose
                            // number is 0 is kept.
                            if (Options.InjectionInputList.Count > 0 && injection > 0)
                            {
                                injectionOk = false;
                                if (Options.InjectionInputList.Contains(injection))
                                {
                                    injectionOk = true;
                                }
                            }

                            if (sampleSetOk && sampleOk && vialOk && injectionOk)
                            {
                                this.InjectionsIds.Add(inj.Get("InjectionId"));
                            }
                        }
                        catch (ArgumentException)
                        {
                            throw;
                        }
                        catch
                        {
                        }
                    }

                    // Sorted, so the export and the metadata see the ids in ascending order,
                    // whatever order the fetch returned them in.
                    this.InjectionsIds.Sort();
                    if (this.InjectionsIds.Count == 0)
                    {
                        throw new ApplicationException("No injections match the filters");
                    }
                }
                else
                {
                    TLogger.Error(session.ErrorMessage);
                }
            }

        }

        /// <summary>
        /// Reads the service names from a new Project object without logging in, and keeps only the
        /// elements that are strings.
        /// </summary>
        internal static List<string> Services()
        {
            var empowerService = new Project();
            List<string> services = new List<string>();
            foreach (object element in empowerService.Services)
            {
                if (element is string)
                {
                    services.Add(element as string);
                }
            }

            return services;
        }

        /// <summary>
        /// Clears the tree first, so projects from an earlier call do not remain. Returns an empty
        /// string on success, otherwise the reason why the tree is empty.
        /// </summary>
        internal static string ProjectNames(string service, string userName, string password, ref Tornero.TProject aProjectTree)
        {
            aProjectTree.Clear();

            string errorMessage = "";
            using (var session = new TEmpowerSession(service, userName, password))
            {
                if (session.IsLogged)
                {
                    List<string> projectPath = new List<string>();

                    object names = session.EmpowerProject.Names;
                    // DBNull means there are no projects. Any other value is cast to string[]; a
                    // value of another type throws InvalidCastException to the caller.
                    if (names is System.DBNull)
                    {
                        errorMessage = "No Empower Projects Found";
                        TLogger.Error(errorMessage);
                    } else
                    {
                        projectPath.AddRange((string[])names);
                        aProjectTree.BuildTree(projectPath);
                    }
                }
                else
                {
                    errorMessage = session.ErrorMessage;
                }
            }

            return errorMessage;
        }

        /// <summary>
        /// A count is never negative, so the result only shows that listing the services finished;
        /// a failure comes out as an exception from Services.
        /// </summary>
        internal static bool TestEmpower()
        {
            return Services().Count >= 0;
        }

        private static readonly Guid uuid = new Guid("00000000-0000-0000-0000-000000000000");
        private static readonly byte[] tarabelo = System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(uuid.ToString()));
    }
}
