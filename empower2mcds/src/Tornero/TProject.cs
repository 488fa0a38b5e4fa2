/*
 * Builds a tree of project nodes from backslash-separated project paths, finds a node by its path
 * segments, and processes nodes by exporting their injections into directories. BuildTree and
 * BuildTreeStack create a child for each new path segment and reuse existing children, so shared
 * prefixes are merged. Process opens a TEmpowerSession on the node's joined Path and fetches
 * injections through an InjectionViewer, retrying failed fetches. It hands each injection to
 * TInjection.Process and returns the highest status code seen, recursing into subprojects when no
 * injection ids are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MillenniumToolkit;

namespace empower2mcds.Tornero {
    internal class TProject {
        /// <summary>
        /// Path segments from the root down to and including this node; the parameterless root has
        /// an empty list. Process joins them with a backslash to open the session.
        /// </summary>
        private readonly List<string> Path;

        internal string Name { get; private set; }
        internal List<TProject> SubProjects { get; private set; }
        /// <summary>
        /// Number of children added by BuildTreeStack; Clear resets it to zero.
        /// </summary>
        internal int Count{ get; private set; }
        internal bool IsLogged { get; private set; }
        private MillenniumToolkit.Project Project { get; set; }

        internal TProject() {
            Name = "";
            SubProjects = new List<TProject>();
            Path = new List<string>();
            Count = 0;
            Project = new MillenniumToolkit.Project();
        }
        /// <summary>
        /// The path is matched against this node's children, so it must not include this node's own
        /// name. An empty path or a missing segment yields a new empty TProject (Name "") rather
        /// than null.
        /// </summary>
        internal TProject Find(List<string> projectPath) {
            if (projectPath.Count > 0) {
                List<string> pathList = new List<string>(projectPath);
                // Reversed so the first segment ends on top of the stack: ["A","B"] is pushed as B
                // then A, and Pop returns A first.
                pathList.Reverse();
                Stack<string> pathStack = new Stack<string>(pathList);
                return this.Find(pathStack);
            }

            return new TProject();
        }

        private TProject Find(Stack<string> projectStack) {
            if (projectStack.Count > 0) {
                string projectStackItem = projectStack.Pop();
                foreach (TProject subProject in this.SubProjects) {
                    if (subProject.Name == projectStackItem) {
                        // Descends only while segments remain, so the last matched segment's node
                        // is the one returned.
                        if (projectStack.Count > 0) {
                            return subProject.Find(projectStack);
                        }

                        return subProject;
                    }
                }
            }
            return new TProject();
        }

        internal TProject(string aName, List<string> aPath) {
            Name = aName;
            SubProjects = new List<TProject>();
            Path = aPath;
            Count = 0;
            Project = new MillenniumToolkit.Project();
        }

        internal void BuildTree(List<string> projectList) {
            foreach (string projectListItem in projectList) {
                // Split always returns at least one element, so an empty string or a trailing
                // backslash produces a child whose name is an empty string. For example "Lab\\QC"
                // becomes ["Lab","QC"], giving child Lab with grandchild QC.
                List<string> pathList = new List<string>(projectListItem.Split('\\'));
                if (pathList.Count > 0) {
                    // A fresh path list per entry, so segments from one entry do not leak into the
                    // next.
                    List<string> projectPath = new List<string>();
                    pathList.Reverse();
                    Stack<string> pathStack = new Stack<string>(pathList);
                    this.BuildTreeStack(pathStack, projectPath);
                }
            }
        }

        private void BuildTreeStack(Stack<string> aProjectStack, List<string> aPath) {
            if (aProjectStack.Count == 0)
                return;

            string levelName = aProjectStack.Pop();
            // aPath is shared down the recursion and grows by one segment per level, so it holds
            // the full path to the node being visited.
            aPath.Add(levelName);
            bool projectWasFound = false;
            foreach (TProject subProject in SubProjects) {
                if (subProject.Name == levelName) {
                    projectWasFound = true;
                    subProject.BuildTreeStack(aProjectStack, aPath);
                    break;
                }
            }
            if (projectWasFound == false) {
                // Each new node gets a copy of aPath because the shared list keeps growing as
                // deeper segments are added. Duplicate entries reuse existing nodes and leave
                // Count unchanged.
                SubProjects.Add(new TProject(levelName, new List<string>(aPath)));
                ++Count;
                SubProjects.Last().BuildTreeStack(aProjectStack, aPath);
            }
        }

        internal int Process(List<int> aInjectionIds, TOptions aOptions,
            string aDirectoryPath, List<TMetadata> aTorneroMD, ref List<string> aProcessedList) {
            int result = 0;
            TLogger.Interactive("\n");
            TLogger.Info($"Processing project '{Name}'...");
            TLogger.Interactive("\n");
            // The directory is recorded before any fetch, so it is listed even if the session or a
            // fetch fails.
            aProcessedList.Add(aDirectoryPath);
            // An empty id list means the whole project: every injection of this node, then every
            // subproject.
            if (aInjectionIds.Count == 0) {
                using (TEmpowerSession session = new TEmpowerSession(string.Join("\\", Path), aOptions)) {
                    if (session.IsLogged) {
                        int index = 0;
                        InjectionViewer injectionViewer = new InjectionViewer {
                            Criteria = mtkCriteria.mtkSearch
                        };
                        SearchFields searchFields = injectionViewer.SearchFields;
                        // InjectionId greater than -1 is the search used here to select every
                        // injection.
                        SearchField searchField = new SearchField {
                            Operator = mtkOperator.mtkGT,
                            Condition = "-1",
                            Name = "InjectionId",
                            Type = mtkFieldType.mtkInjection
                        };
                        searchFields.Add(searchField);
                        Injections injections = null;
                        // i runs 2, 1, 0, giving up to three attempts with a one-second pause
                        // between them and none after the last. If all fail, the exception thrown
                        // below leaves the using block and the recursion, so remaining subprojects
                        // are not processed.
                        for (int i = 2; i >= 0; --i) {
                            try {
                                injections = injectionViewer.Fetch();
                                break;
                            }
                            catch (Exception exception) {
                                TLogger.Error(exception.Message);
                                if (i > 0) {
                                    TLogger.Warn("Trying to repeat fetch");
                                    System.Threading.Thread.Sleep(1000);
                                }
                            }
                        }
                        if (injections == null) {
                            throw new Exception("Failed fetch");
                        }
                        foreach (Injection injection in injections) {
                            // index is pre-incremented, so injections are numbered from 1 within
                            // this project.
                            int processResult = TInjection.Process(injection, ++index, aDirectoryPath, aTorneroMD, ref aProcessedList);
                            if (result < processResult)
                                result = processResult;
                        }
                    }
                    else {
                        TLogger.Error($@"Unable to process {Name} project: {session.ErrorMessage}");
                        // A login failure yields status 2. The subproject loop below still runs
                        // because it sits outside the session block.
                        result = 2;
                    }
                }
                // Each child gets its own subdirectory named after it and is processed with an
                // empty id list, so the whole subtree is visited depth first.
                foreach (TProject subProject in SubProjects) {
                    string subProjectPath = System.IO.Path.Combine(aDirectoryPath, subProject.Name);
                    TFileSystem.SetupDirectory(subProjectPath);
                    int processResult = subProject.Process(new List<int>(), aOptions, subProjectPath, aTorneroMD, ref aProcessedList);
                    if (result < processResult)
                        result = processResult;
                }
            }
            else {
                using (TEmpowerSession session = new TEmpowerSession(string.Join("\\", Path), aOptions)) {
                    if (session.IsLogged) {
                        int index = 0;
                        foreach (int injectionId in aInjectionIds) {
                            InjectionViewer injectionViewer = new InjectionViewer {
                                Criteria = mtkCriteria.mtkSearch
                            };
                            SearchFields searchFields = injectionViewer.SearchFields;
                            // One equality search per id, so each id costs a separate fetch with
                            // its own retries.
                            SearchField searchField = new SearchField {
                                Operator = mtkOperator.mtkEQ,
                                Condition = injectionId.ToString(),
                                Name = "InjectionId",
                                Type = mtkFieldType.mtkInjection
                            };
                            searchFields.Add(searchField);
                            Injections injections = null;
                            for (int i = 2; i >= 0; --i) {
                                try {
                                    injections = injectionViewer.Fetch();
                                    break;
                                }
                                catch (Exception exception) {
                                    TLogger.Error(exception.Message);
                                    if (i > 0) {
                                        TLogger.Warn("Trying to repeat fetch");
                                        System.Threading.Thread.Sleep(1000);
                                    }
                                }
                            }
                            if (injections == null) {
                                throw new Exception("Failed fetch");
                            }
                            // Only an exact single match is processed; an id with no match is
                            // skipped silently, and index counts only the injections actually
                            // processed.
                            if (injections.Count == 1) {
                                int processResult = TInjection.Process(injections.Item(0), ++index, aDirectoryPath, aTorneroMD, ref aProcessedList);
                                if (result < processResult)
                                    result = processResult;
                            }
                        }
                    }
                    else {
                        TLogger.Error($@"Unable to process {Name} project: {session.ErrorMessage}");
                        result = 2;
                    }
                }
            }
            TLogger.Info($"Project '{Name}' processed");
            TLogger.Interactive("\n");
            return result;
        }

        /// <summary>
        /// Path and Project are left unchanged; only the name, children, count and login flag are
        /// reset.
        /// </summary>
        internal void Clear() {
            SubProjects.Clear();
            Name = "";
            Count = 0;
            IsLogged = false;
        }
    }
}
