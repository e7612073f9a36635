using System;
using System.IO;
using System.ServiceModel;
using Stubs;
using Telerik.JustTrace.AutoUpdates.New;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xunit runs the tests in the test host's own AppDomain (xunit.runner.json: unloading a domain
    /// with the command server's pipe listeners in it crashes Mono), whose config is the test
    /// host's. The update window's side runs in a domain of its own, with this project's
    /// App.config, as the host program's config would give it.
    /// </summary>
    public class UpdatesServiceTests
    {
        public class UpdateWindowSide : MarshalByRefObject
        {
            public string DownloadUrl(string senderMail, string password, string version)
            {
                var info = Updater.CreateNew().GetLatestVersionInfo(new UserCredentials { SenderMail = senderMail, Password = password }, version, false);
                return info == null ? null : info.DownloadUrl;
            }
        }

        [Fact]
        public void LatestVersionInfoNeedsSignIn()
        {
            var host = new ServiceHost(new UpdatesService(Exe.Folder), new Uri("http://127.0.0.1:8732/UpdatesService"));
            host.AddServiceEndpoint(typeof(IUpdatesService), new BasicHttpBinding(), string.Empty);
            host.Open();
            var domain = AppDomain.CreateDomain("UpdateWindow", null, new AppDomainSetup { ApplicationBase = Exe.Folder, ConfigurationFile = Path.Combine(Exe.Folder, "Tests.dll.config") });
            try
            {
                var updateWindow = (UpdateWindowSide)domain.CreateInstanceAndUnwrap(typeof(UpdateWindowSide).Assembly.FullName, typeof(UpdateWindowSide).FullName);

                var url = updateWindow.DownloadUrl("jane.doe@example.com", "secret", "1.2.0.0");
                Assert.Equal(Path.Combine(Exe.Folder, "setup-1.2.0.0.msi"), new Uri(url).LocalPath);

                Assert.Null(updateWindow.DownloadUrl("jane.doe@example.com", string.Empty, "1.2.0.0"));
            }
            finally
            {
                AppDomain.Unload(domain);
                host.Close();
            }
        }
    }
}
