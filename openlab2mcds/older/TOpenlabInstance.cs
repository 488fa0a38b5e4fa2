/*
 * Logs in to the local OpenLAB service, finds a project by name and walks down an optional chain
 * of result subfolders. It then hands the chosen results directory to TFolder.Process and writes
 * the resulting exchange list through TExchange. Run drives this sequence and maps failures to
 * exit codes: -1 for option, login or application errors, -11 for I/O errors and -111 for anything
 * else. The shared TOptions carries the UserTicket that Login fills and that GetProjectId and
 * Project.Open read, so login has to succeed first.
 */
using Agilent.OpenLab.DataAnalysis.Api;
using Agilent.OpenLab.DataAnalysis.Api.Client;
using Agilent.OpenLab.SharedServices;
using Agilent.OpenLab.SharedServices.Security;
using Agilent.OpenLab.Storage;
using openlab2mcds.Tornero;
using openlab2mcds.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using File = System.IO.File;



namespace openlab2mcds 
{
	internal class TOpenlabInstance 
	{
		/// <summary>
		/// Named-pipe address of the local OpenLAB services; every connection made in this class
		/// uses it.
		/// </summary>
		internal static readonly string LocalUrl = "net.pipe://localhost/Agilent/OpenLAB/";
		private readonly TOptions Options;
		private bool IsLogged;

		internal string LoginErrorMessage { get; set; }

		//////////////////////////////////////////////////////////////////////

		public TOpenlabInstance(TOptions aOptions) 
		{
			Options = aOptions;
			IsLogged = string.IsNullOrEmpty(Options.UserTicket);
			Options.UserTicket = "";    // Empty this to prevent login after opening the project, which leads to a lock crash
			LoginErrorMessage = "";
		}


		/// <summary>
		/// Password is later passed to Utils_Crypt.DecryptString during login, so it must already
		/// be the output of EncryptString from the same process.
		/// </summary>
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
        /// Repoints the file target created by TLogger.Configure when LogFilename is set. If that
        /// target is missing or of another type, the cast or member access throws, and only a
        /// warning is logged while the default file stays in use.
        /// </summary>
        private void Prepare() 
		{
			// Redirect LOG to file
			if (!string.IsNullOrEmpty(Options.LogFilename)) 
			{
				TLogger.Debug($"Redirect LOG to '{Options.LogFilename}'");
				try 
				{


					var fileTarget = (NLog.Targets.FileTarget)NLog.LogManager.Configuration.FindTargetByName("log_file");
					fileTarget.FileName = Options.LogFilename;
					NLog.LogManager.ReconfigExistingLoggers();
				}
				catch 
				{
					TLogger.Warn($"Redirection of LOG failed");
				}
			}
		}


		internal int Run() 
		{
            // Test mode returns success before logging in or touching the file system.
            if (Options.IsOnlyTest)
                return 0;

            int taskError;
            Prepare();
            // Any collected option error aborts with -1 before a login is attempted.
            if (Options.ErrorMessages.Count > 0) 
			{
				foreach (string item in Options.ErrorMessages)
					TLogger.Error(item);
				return -1;
			}

			try 
			{
				// First, perform login
				IsLogged = Login();
				// Now, if user wasn't logged, raise an exception stopping any further execution.
				// This exception is being catched in the external try/catch block.
				if (!IsLogged)
					throw new ApplicationException($"Fatal error");
			}
			catch (Exception ex) 
			{
				TLogger.Error($"Login failed: {ex.Message}");
				taskError = -1;
				return taskError;
			}


			// Login successful...continue with export
			TLogger.Info("Starting export to TORNERO format");
			TLogger.Interactive("\n");

			taskError = 0;
			try 
			{
                // The base directory is prepared before the project lookup, so it exists even when
                // the project name is not found.
                TFileSystem.SetupDirectory(Options.BaseDirectoryPath);

                TLogger.Debug("Processing ...");

				// Get project id
				if (!GetProjectId(out int projectId))
					throw new ApplicationException($"Project '{Options.ProjectName}' not found");

				// Open project
				TTiming timProjectOpen = new TTiming("Open project");
				IProject project = Project.Open(new Uri(LocalUrl), Options.UserTicket, projectId);
                timProjectOpen.StopAndLog();

				string dstPath = Path.Combine(Options.BaseDirectoryPath, Options.ProjectName);
                TFileSystem.SetupDirectory(dstPath);
                TLogger.Debug($"Project directory is {dstPath}");


				TTiming timGetResultsDirectory = new TTiming("Get loadable results");
				IDirectory<IResultMetadata> directory = project.GetResultsDirectory();
                // Each name in FolderPath is searched among the subdirectories of the directory
                // chosen so far, so the list acts as a path from the root. For example, ["A","B"]
                // descends into A and then into A's B, and dstPath mirrors this as project/A/B. A
                // missing name throws and yields -1.
                if (Options.FolderPath.Count > 0)
				{
					foreach (string folder in Options.FolderPath)
					{
						bool found = false;
                        foreach (IDirectory<IResultMetadata> subdir in directory?.GetContents()?.Subdirectories)
                        {
                            if (subdir.Name.Equals(folder))
                            {
                                directory = subdir;
                                dstPath = Path.Combine(dstPath, subdir.Name);
                                TFileSystem.SetupDirectory(dstPath);
                                found = true;
                            }
                        }
						if (!found)
							throw new ApplicationException($"Unable to get {folder} directory in {directory.Name}");
                    }                        
				}
				timGetResultsDirectory.StopAndLog();


				TLogger.Info($"Processing data set...");

				List<string> exchangeList = new List<string>();
				// exchangeList is filled through TFolder.Process. It is then checked and written
				// as the exchange file, and only a successful check leads to that file.
				taskError = TFolder.Process(directory, dstPath, Options, GetTorneroOpenlabMetadata(), ref exchangeList);
				// Success requires at least one ".tornero" entry; other exchange entries alone count
				// as failure.
				if (!exchangeList.Where(x => x.EndsWith(".tornero")).ToList().Any()) 
				{
					throw new ApplicationException("No injections were actually processed");
				}

				// Reached only after at least one ".tornero" entry exists, so an exchange file is
				// never produced for an empty run.
				TExchange.GenerateExchangeFile(Options.ExchangeFile, Options.BaseDirectoryPath, exchangeList);
				TLogger.Info($"Data set has been processed");
			}
			catch (ApplicationException ex) 
			{
				TLogger.Error($"{ex.Message}");
				taskError = -1;
				return taskError;
			}
			catch (IOException ex) 
			{
				TLogger.Error($"{ex.Message}");
				taskError = -11;
				return taskError;
			}
           catch (Exception ex) 
			{
				TLogger.Error($"{ex.Message}");
				taskError = -111;
				return taskError;
			}
            return taskError;
		}

		/// <summary>
		/// Names are compared exactly, including case, and the first match wins. Each project is
		/// fetched again by id to read its name. projectId stays -1 when nothing matches, and the
		/// return turns that into false.
		/// </summary>
		private bool GetProjectId(out int projectId) 
		{
			projectId = -1;

			using Connection connection = new Connection(LocalUrl, Options.UserTicket);
			foreach (ProjectInfo item in connection.Projects.GetAllProjectsInfo()) 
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
		/// List options are joined with "|" and folders with "/", so an empty list becomes an empty
		/// string rather than a missing entry.
		/// </summary>
		private List<TMetadata> GetTorneroOpenlabMetadata() 
		{
			List<TMetadata> metadata = new List<TMetadata>();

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
        /// Perform login against OpenLAB, using the reserved communication channel
		/// for local connections.
		/// See:
        /// https://www.agilent.com/cs/library/usermanuals/Public/OL_CM_Developers_Guide_UM_ENG_4.4.4.pdf
        /// </summary>
		/// <returns></returns>
		internal bool Login() 
		{
			TTiming timing = new TTiming("Login");

            // An existing UserTicket ends login at once. The timing started above is then never
            // logged.
            if (!string.IsNullOrEmpty(Options.UserTicket))
                return true;

            // The first attempt connects without credentials and merges the storage service's
            // tickets into the container. Exceptions other than UserAuthenticationException are
            // not caught here and reach the catch in Run.
            try 
			{
				using (Connection connectionOpenLAB = new Connection(LocalUrl)) 
				{
					StorageConnection connectionStorageParameters = new StorageConnection(
                        connectionOpenLAB.Storage.ConnectionParameters);

					TicketContainer ticketContainer = connectionOpenLAB.GetTicketContainer();
					if (connectionStorageParameters.GetTicketContainer() != null) 
					{
						ticketContainer.AddAllTickets(connectionStorageParameters.GetTicketContainer());
					}

					Options.UserTicket = ticketContainer.ToString();
				}
			}
			catch (UserAuthenticationException ex) 
			{
				// This fallback connects with the user name and the decrypted password. Its
				// failure is logged and recorded in LoginErrorMessage instead of being rethrown.
				TLogger.Debug(ex.Message);
				TLogger.Debug("Trying other authentication method.");
                try 
				{
					using (Connection connectionOpenLAB = new Connection(
                            LocalUrl, 
                            Options.UserName, 
                            Utils_Crypt.DecryptString(Options.Password))) 
					{
						Options.UserTicket = connectionOpenLAB.GetTicketContainer().ToString();
						if (Options.UserTicket != "")
							TLogger.Debug($"Login user: {Options.UserName}");
					}
				}
				catch (Exception ex2)
				{
					LoginErrorMessage = ex2.Message;
					TLogger.Error(LoginErrorMessage);
					TLogger.Error($"Login failed!");
				}
			}

			timing.StopAndLog();
			// The result depends only on whether a ticket was obtained. For example, a connection
			// that returns an empty ticket string counts as a failed login.
			if (Options.UserTicket == "")
				return false;
			return true;
		}

		
	}
}
