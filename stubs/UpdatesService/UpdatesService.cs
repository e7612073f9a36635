// Stand-in for the vendor's updates web service, which these machines cannot reach. It serves
// IUpdatesService over BasicHttpBinding from the builds listed in builds.xml beside it, and signs
// in anyone who gives an e-mail and a password or key.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Entities;
using Telerik.WebSite.DataContracts;

namespace Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class UpdatesService : IUpdatesService
    {
        private class Build
        {
            public Version Version;
            public DateTime Date;
            public FileType Type;
            public string Notes;
            public string File;
        }

        private readonly string dataFolder;
        private readonly List<Build> builds;

        /// <summary>
        /// Reads builds.xml from the given folder, which also holds each build's file.
        /// </summary>
        public UpdatesService(string dataFolder)
        {
            this.dataFolder = dataFolder;
            this.builds = XElement.Load(Path.Combine(dataFolder, "builds.xml")).Elements("build")
                .Select(b => new Build
                {
                    Version = new Version((string)b.Attribute("version")),
                    Date = (DateTime)b.Attribute("date"),
                    Type = (FileType)Enum.Parse(typeof(FileType), (string)b.Attribute("type")),
                    Notes = (string)b.Element("notes"),
                    File = (string)b.Attribute("file")
                })
                .ToList();
        }

        /// <summary>
        /// Builds newer than version; internal builds count only when asked for.
        /// </summary>
        private IEnumerable<Build> Newer(string version, bool includeInternalBuilds)
        {
            var current = new Version(version);
            return this.builds.Where(b => b.Version > current && (includeInternalBuilds || b.Type == FileType.Official));
        }

        public bool CheckForLatestVersion(string version)
        {
            return CheckForLatestOrInternalVersion(version, false);
        }

        public bool CheckForLatestOrInternalVersion(string version, bool includeInternalBuilds)
        {
            return Newer(version, includeInternalBuilds).Any();
        }

        public ToolVersion[] GetLatestToolVersions(string version)
        {
            return GetLatestOrInternalToolVersions(version, false);
        }

        public ToolVersion[] GetLatestOrInternalToolVersions(string version, bool includeInternalBuilds)
        {
            return Newer(version, includeInternalBuilds)
                .Select(b => new ToolVersion { Version = b.Version.ToString(), Date = b.Date, ReleaseNotes = b.Notes })
                .ToArray();
        }

        /// <summary>
        /// Null without an e-mail and a password or key, or for a version it does not hold;
        /// otherwise a file: URI of that build's file. canAccessAmazon is not used: there is one
        /// place to download from.
        /// </summary>
        public VersionInfo GetLatestVersionUrl(UserCredentials credentials, string version, bool canAccessAmazon)
        {
            if (credentials == null || string.IsNullOrEmpty(credentials.SenderMail) ||
                (string.IsNullOrEmpty(credentials.Password) && string.IsNullOrEmpty(credentials.UserKey)))
            {
                return null;
            }

            var build = this.builds.FirstOrDefault(b => b.Version.ToString() == version);
            if (build == null)
            {
                return null;
            }

            return new VersionInfo { DownloadUrl = new Uri(Path.Combine(this.dataFolder, build.File)).AbsoluteUri };
        }

        /// <summary>
        /// Serves on the address given as the argument, or on the config's, until Enter or the end
        /// of input.
        /// </summary>
        static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["address"];
            var host = new ServiceHost(new UpdatesService(AppDomain.CurrentDomain.BaseDirectory), new Uri(address));
            host.AddServiceEndpoint(typeof(IUpdatesService), new BasicHttpBinding(), string.Empty);
            host.Open();
            Console.WriteLine("Serving IUpdatesService at " + address + "; press Enter to stop.");
            Console.ReadLine();
            host.Close();
        }
    }
}
