// Stand-in for the Agilent OpenLab SDK (not the vendor's code): the data analysis project browser, written from openlab2mcds' calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Agilent.OpenLab.DataAnalysis.Api
{
    public interface IProject
    {
        IDirectory<IResultMetadata> GetResultsDirectory();
    }

    public interface IDirectory<T>
    {
        string Name { get; }
        IDirectoryContents<T> GetContents();
    }

    public interface IDirectoryContents<T>
    {
        IReadOnlyCollection<T> Items { get; }
        IReadOnlyCollection<IDirectory<T>> Subdirectories { get; }
    }

    public interface IResultMetadata
    {
        string Name { get; }
        IEnumerable<IResultVersion> GetVersions();
    }

    public interface IResultVersion
    {
        IResult GetResult();
    }

    public interface IResult
    {
        IReadOnlyCollection<ISample> GetSamples();
    }

    public interface ISample
    {
        string Name { get; }
        string Description { get; }
        int OrderNumber { get; }
        SampleLocation Location { get; }
        IReadOnlyCollection<IInjection> GetInjections();
    }

    public interface IInjection
    {
        string Name { get; }
        AcquisitionInfo Acquisition { get; }
    }

    /// <summary>
    /// Where a sample stood (vial).
    /// </summary>
    public class SampleLocation
    {
        public string FullLocation { get; set; }
    }

    /// <summary>
    /// When an injection was acquired.
    /// </summary>
    public class AcquisitionInfo
    {
        public DateTime Timestamp { get; set; }
    }
}

namespace Agilent.OpenLab.DataAnalysis.Api.Client
{
    /// <summary>
    /// Opens a project of the data folder: its results directory is the folder
    /// &lt;project name&gt;/Results, a result is a sub-folder named *.rslt or *.sirslt holding
    /// result.json, every other sub-folder is a directory.
    /// </summary>
    public static class Project
    {
        /// <summary>
        /// aUri is ignored in this stub, and the project is found by its id under DataFolder.Root
        /// on the local disk; the SDK's client uses that address to reach the OpenLab server.
        /// </summary>
        public static IProject Open(Uri aUri, string aTicket, int aProjectId)
        {
            DataFolder.CheckTicket(aTicket);
            return new ProjectFolder(Path.Combine(DataFolder.Root, (string)DataFolder.Project(aProjectId)["Name"], "Results"));
        }

        private static bool IsResult(string aName)
        {
            return aName.EndsWith(".rslt") || aName.EndsWith(".sirslt");
        }

        private class ProjectFolder : IProject
        {
            private readonly string Path;

            internal ProjectFolder(string aPath)
            {
                Path = aPath;
            }

            public IDirectory<IResultMetadata> GetResultsDirectory()
            {
                return new ResultsDirectory(Path);
            }
        }

        private class ResultsDirectory : IDirectory<IResultMetadata>, IDirectoryContents<IResultMetadata>
        {
            private readonly DirectoryInfo Folder;

            internal ResultsDirectory(string aPath)
            {
                Folder = new DirectoryInfo(aPath);
            }

            public string Name => Folder.Name;

            public IDirectoryContents<IResultMetadata> GetContents()
            {
                return this;
            }

            private IEnumerable<DirectoryInfo> Folders => Folder.Exists ? Folder.GetDirectories().OrderBy(d => d.Name) : Enumerable.Empty<DirectoryInfo>();

            public IReadOnlyCollection<IResultMetadata> Items => Folders.Where(d => IsResult(d.Name)).Select(d => new ResultFolder(d)).ToList();

            public IReadOnlyCollection<IDirectory<IResultMetadata>> Subdirectories => Folders.Where(d => !IsResult(d.Name)).Select(d => new ResultsDirectory(d.FullName)).ToList();
        }

        /// <summary>
        /// A result folder has one version: its result.json.
        /// </summary>
        private class ResultFolder : IResultMetadata, IResultVersion, IResult
        {
            private readonly DirectoryInfo Folder;

            internal ResultFolder(DirectoryInfo aFolder)
            {
                Folder = aFolder;
            }

            public string Name => Folder.Name;

            public IEnumerable<IResultVersion> GetVersions()
            {
                return new IResultVersion[] { this };
            }

            public IResult GetResult()
            {
                return this;
            }

            public IReadOnlyCollection<ISample> GetSamples()
            {
                var result = DataFolder.Read(System.IO.Path.Combine(Folder.FullName, "result.json"));
                return result["Samples"].Select(s => new Sample(s)).ToList();
            }
        }

        private class Sample : ISample
        {
            private readonly JToken Data;

            internal Sample(JToken aData)
            {
                Data = aData;
            }

            public string Name => (string)Data["Name"];
            public string Description => (string)Data["Description"];
            public int OrderNumber => (int?)Data["OrderNumber"] ?? 0;
            public SampleLocation Location => new SampleLocation { FullLocation = (string)Data["Location"]?["FullLocation"] };

            public IReadOnlyCollection<IInjection> GetInjections()
            {
                return (Data["Injections"] ?? new JArray()).Select(i => new Injection(i)).ToList();
            }
        }

        private class Injection : IInjection
        {
            private readonly JToken Data;

            internal Injection(JToken aData)
            {
                Data = aData;
            }

            public string Name => (string)Data["Name"];

            public AcquisitionInfo Acquisition
            {
                get
                {
                    DateTime.TryParse((string)Data["Acquired"]?["ModificationDate"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime timestamp);
                    return new AcquisitionInfo { Timestamp = timestamp };
                }
            }
        }
    }
}
