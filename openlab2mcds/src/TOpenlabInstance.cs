/*
 * Drives one export run. It checks the options, logs in to the local services, finds the project
 * by name, walks down to the requested results folder and hands it to TFolder.Process, then writes
 * the exchange file from the list that call fills. Login builds the two static TApiService
 * clients, one for shared services and one for data analysis, which RunAsync and the static
 * getters then use, so Login has to run before any of them. Both clients share the ticket kept in
 * Options.UserTicket. RunAsync reports failures as integer return codes rather than letting them
 * propagate.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using Agilent.OpenLab.SharedServices;
using openlab2mcds.Tornero;
using static Agilent.OpenLab.SharedServices.Connection;

namespace openlab2mcds
{
    internal class TOpenlabInstance
    {
        internal string LoginErrorMessage { get; set; }
        readonly TOptions Options;
        bool IsLogged;

        /// <summary>
        /// Named-pipe address used by the Connection fallback in Login and by GetProjectId.
        /// </summary>
        internal static readonly string LocalUrl = "net.pipe://localhost/Agilent/OpenLAB/";
        internal static readonly string baseUrlSS = "https://localhost";
        internal static readonly string baseUrlDA = "https://localhost:52088";

        /// <summary>
        /// Static, so every instance shares the clients from the latest Login call; both are null
        /// until Login runs.
        /// </summary>
        public static TApiService apiServiceDA, apiServiceSS;

        public static TApiService GetDAApiService()
        {
            return apiServiceDA;
        }

        public static TApiService GetSSApiService()
        {
            return apiServiceSS;
        }

        public TOpenlabInstance(TOptions aOptions)
        {
            Options = aOptions;

            IsLogged = string.IsNullOrEmpty(Options.UserTicket);
            // Clearing the ticket means Login takes its password path unless the ticket is set
            // again first.
            Options.UserTicket = "";
            LoginErrorMessage = "";
        }

        public TOpenlabInstance(string aUsername, string aPassword)
        {
            Options = new TOptions();
            Options.UserName = aUsername;
            Options.Password = aPassword;
            IsLogged = false;
            Options.UserTicket = "";
        }

        internal string GetUserTicket()
        {
            return Options.UserTicket;
        }

        /// <summary>
        /// Points the "log_file" target created in TLogger.Configure at Options.LogFilename. If
        /// that target is missing or is not a FileTarget, the exception is caught and only a
        /// warning is logged.
        /// </summary>
        void Prepare()
        {
            if (!string.IsNullOrEmpty(Options.LogFilename))
            {
                TLogger.Debug($"Redirect LOG to '{Options.LogFilename}'");
                try
                {
                    var logfile = (NLog.Targets.FileTarget)NLog.LogManager.Configuration.FindTargetByName("log_file");
                    logfile.FileName = Options.LogFilename;
                    // Makes loggers that already exist pick up the changed file name.
                    NLog.LogManager.ReconfigExistingLoggers();
                }
                catch
                {
                    TLogger.Warn($"Redirection of LOG failed");
                }
            }
        }

        /// <summary>
        /// Blocks the caller until RunAsync finishes, then returns its code.
        /// </summary>
        internal int Run()
        {
            return this.RunAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns 0 on success or for a test-only run. Returns -1 for option errors, a failed
        /// login or an ApplicationException, -11 for an IOException, and -111 for any other
        /// exception during the export.
        /// </summary>
        internal async Task<int> RunAsync()
        {
            if (Options.IsOnlyTest)
                return 0;

            Prepare();

            // Errors collected by TOptions.Configure stop the run here, before any network call is
            // made.
            if (Options.ErrorMessages.Count > 0)
            {
                foreach (var errorMessage in Options.ErrorMessages)
                    TLogger.Error(errorMessage);

                return -1;
            }

            try
            {
                // Exceptions other than UserAuthenticationException escape Login and are reported
                // by this catch.
                IsLogged = Login();
                if (!IsLogged)
                    throw new ApplicationException("Fatal error");
            }
            catch (Exception e)
            {
                TLogger.Error("Login failed: " + e.Message);
                return -1;
            }

            TLogger.Info("Starting export to TORNERO format");
            TLogger.Interactive("\n");

            int returnCode = 0;
            try
            {
                TFileSystem.SetupDirectory(Options.BaseDirectoryPath);
                TLogger.Debug("Processing ...");

                // Looks the project up by name; -1 means no project has exactly that name.
                var projectId = this.GetProjectIdAsync(apiServiceSS).GetAwaiter().GetResult();
                if (projectId < 0)
                    throw new ApplicationException($"Project '{Options.ProjectName}' not found");

                var versionResponse = await apiServiceDA.GetVersionAsync();
                OLVersion apiVersion = JsonConvert.DeserializeObject<OLVersion>(versionResponse);
                // If the version response deserializes to null, the version string passed on below
                // is null.
                string version = apiVersion?.Version.ToString();
                apiServiceDA.SetDAVersion(version);

                apiServiceDA.SetProjectId(projectId);
                // The output tree starts at BaseDirectoryPath/ProjectName.
                string folderDirectoryPath = Path.Combine(Options.BaseDirectoryPath, Options.ProjectName);
                TFileSystem.SetupDirectory(folderDirectoryPath);
                TLogger.Debug("Project directory is " + folderDirectoryPath);

                var timer = new TTiming("Get loadable results", true);
                var resultsDirectory = await apiServiceDA.GetResultsDirectoryAsync();
                var resultsFolderContents = await apiServiceDA.GetResultsFolderContentsAsync(resultsDirectory.Path);
                // Each requested folder is looked up inside the previous match, and the output path
                // nests with it. For example, ["A","B"] exports the results folder A/B into
                // Project/A/B.
                if (Options.FolderPath.Count > 0)
                {
                    foreach (var folder in Options.FolderPath)
                    {
                        bool found = false;
                        foreach (var subfolder in resultsFolderContents.Subfolders)
                        {
                            if (subfolder.Name.Equals(folder))
                            {
                                folderDirectoryPath = Path.Combine(folderDirectoryPath, subfolder.Name);
                                TFileSystem.SetupDirectory(folderDirectoryPath);
                                resultsDirectory = (OLResultsDirectory)subfolder;
                                resultsFolderContents = await apiServiceDA.GetResultsFolderContentsAsync(subfolder.Path);
                                found = true;
                            }
                        }
                        // A name missing at any level aborts the run with -1, and the message
                        // names the folder most recently entered.
                        if (!found)
                            throw new ApplicationException($"Unable to get {folder} directory in {resultsDirectory.Name}");
                    }
                }
                timer.StopAndLog();

                TLogger.Info("Processing data set...");

                List<string> processedList = new List<string>();
                // TFolder.Process fills processedList through the ref parameter. Its return code
                // stands unless a later step throws.
                returnCode = TFolder.Process(resultsDirectory, resultsFolderContents, folderDirectoryPath, Options, GetTorneroOpenlabMetadata(), ref processedList);
                // Only entries ending in ".tornero" count as injections. The exchange file is written
                // only when at least one was produced.
                var numberOfProcessedInjections = processedList.Where(x => x.EndsWith(".tornero")).ToList().Count;

                if (numberOfProcessedInjections == 0)
                {
                    throw new ApplicationException($"No injections were actually processed");
                }

                // Generate exchange file
                TExchange.GenerateExchangeFile(Options.ExchangeFile, Options.BaseDirectoryPath, processedList);

                TLogger.Info("Data set has been processed");
				
            }
            catch (ApplicationException e)
            {
                TLogger.Error(e.Message);
                returnCode = -1;
            }
            catch (IOException e)
            {
                TLogger.Error(e.Message);
                returnCode = -11;
            }
            catch (Exception e)
            {
                TLogger.Error(e.Message);
                returnCode = -111;
            }

            return returnCode;
        }

        /// <summary>
        /// Sets up the client with the ticket from Login. Returns the id of the first project whose
        /// name equals ProjectName, or -1 when none matches or the project list is null.
        /// </summary>
        async private Task<int> GetProjectIdAsync(TApiService apiServiceSS)
        {
            apiServiceSS.SetupClient(Options.UserTicket);
            int projectId = -1;

            var projectList = await apiServiceSS.GetProjectsAsync();
            if (projectList != null)
            {
                foreach (var project in projectList.Projects)
                {
                    if (project.Name == Options.ProjectName)
                    {
                        projectId = project.Id;
                        break;
                    }
                }
            }
            return projectId;
        }

        /// <summary>
        /// Same lookup over the named-pipe Connection; returns true only when a matching project
        /// was found.
        /// </summary>
        bool GetProjectId(out int projectId)
        {
            projectId = -1;
            Connection connection = new Connection(LocalUrl, Options.UserTicket);
            foreach (var item in connection.Projects.GetAllProjectsInfo())
            {
                if (connection.Projects.GetProject(item.Id).Name == Options.ProjectName)
                {
                    projectId = item.Id;
                    break;
                }
            }
            return projectId >= 0;
        }

        /// <summary>
        /// Builds the run metadata for the output, joining each list option into one string. For
        /// example, FolderPath ["A","B"] gives "A/B", SequenceList ["S1","S2"] gives "S1|S2", and
        /// an empty list gives "".
        /// </summary>
        List<TMetadata> GetTorneroOpenlabMetadata()
        {
            var metadata = new List<TMetadata>();
            TBase.AddMetadata(ref metadata, "UTCDateTime", DateTime.UtcNow.ToString(), false);
            TBase.AddMetadata(ref metadata, "Username", Options.UserName, false);
            TBase.AddMetadata(ref metadata, "OutputDirectory", Options.BaseDirectoryPath, false);
            TBase.AddMetadata(ref metadata, "Project", Options.ProjectName, false);
            TBase.AddMetadata(ref metadata, "Folder", string.Join("/", Options.FolderPath), false);
            TBase.AddMetadata(ref metadata, "Sequence", string.Join("|", Options.SequenceList), false);
            TBase.AddMetadata(ref metadata, "Injections", string.Join("|", Options.InjectionList), false);
            TBase.AddMetadata(ref metadata, "InjectionsRegex", string.Join("|", Options.InjectionRegexList), false);
            TBase.AddMetadata(ref metadata, "Interactive", TOptions.Interactive, false);
            return metadata;
        }

        /// <summary>
        /// Creates both API clients over one shared handler, then returns true at once if a ticket
        /// already exists. Otherwise it decrypts the stored password and tries the REST login,
        /// falling back to a named-pipe Connection on UserAuthenticationException. Success is a
        /// non-empty ticket.
        /// </summary>
        internal bool Login()
        {
            TTiming loginTimer = new TTiming("Login", true);
            // Accepts a certificate that has no policy errors, or any certificate when the request
            // goes to a loopback address, as the localhost base URLs below do.
            var handler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
                    errors == System.Net.Security.SslPolicyErrors.None || (message.RequestUri != null && message.RequestUri.IsLoopback)
            };
            apiServiceSS = new TApiService(new HttpClient(handler)
            {
                BaseAddress = new Uri(baseUrlSS)
            });
            apiServiceDA = new TApiService(new HttpClient(handler)
            {
                BaseAddress = new Uri(baseUrlDA)
            });

            if (!string.IsNullOrEmpty(Options.UserTicket))
            {
                apiServiceDA.SetupClient(Options.UserTicket);
                return true;
            }
			else
            {
                try
                {
                    // Options.Password must be text produced by Utils_Crypt.EncryptString in this
                    // same process, because that key is generated anew each run.
                    var decryptedPassword = Utils_Crypt.DecryptString(Options.Password);
                    TLogin login = new(Options.UserName, "", decryptedPassword, "validUserApplication", null);

                    var response = apiServiceSS.Login(login, null, null);
                    
                    // The returned ticket arrives wrapped in double quotes, which are stripped
                    // before it is used.
                    Options.UserTicket = response.Trim(new[] { '\"' });
                    apiServiceDA.SetupClient(Options.UserTicket);
                }
                catch (Agilent.OpenLab.SharedServices.Security.UserAuthenticationException e)
                {
                    TLogger.Debug(e.Message);
                    TLogger.Debug("Trying other authentication method.");

                    try
                    {
                        using Connection connection = new Connection(LocalUrl, Options.UserName, Utils_Crypt.DecryptString(Options.Password));
                        // A failure in this fallback is logged and kept in LoginErrorMessage, and
                        // the ticket stays as it was.
                        Options.UserTicket = $"{connection.GetTicketContainer()}";
                        if (Options.UserTicket != "")
                            TLogger.Debug("Login user: " + Options.UserName);
                    }
                    catch (Exception ex)
                    {
                        LoginErrorMessage = ex.Message;
                        TLogger.Error(LoginErrorMessage);
                        TLogger.Error("Login failed!");
                    }
                }
                loginTimer.StopAndLog();
                // Success is judged only by whether the ticket is non-empty.
                return Options.UserTicket == "" ? false : true;
            }
		}
    }
}
