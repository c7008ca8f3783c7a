using System;
using System.IO;
using FormsHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mivanor.Tests
{
    /// <summary>
    /// Each test: the server stand-in running in-process (G1_SERVER points at it before the app's
    /// classes load), an empty device data folder, and the app started through the host.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        public static readonly G1Server.Server Server = StartServer();

        protected readonly Host Host = new Host();

        static G1Server.Server StartServer()
        {
            var server = new G1Server.Server();
            server.Start(0);
            Environment.SetEnvironmentVariable("G1_SERVER", server.BaseUrl);
            return server;
        }

        protected AppTest(bool start = true)
        {
            var home = StandIn.Device.DataFolder;
            Assert.EndsWith("device", home);
            if (Directory.Exists(home)) Directory.Delete(home, true);
            Directory.CreateDirectory(home);
            StandIn.Device.NetworkOn = true;
            if (start) Host.Start();
        }

        /// <summary>Logs in through LoginPage as a user would, behind the subscription check.</summary>
        protected string Login(string id = "12345", string password = "secret1")
        {
            Host.Show(new mivanor.Pages.LoginPage());
            Host.Type("trUserET", id);
            Host.Type("trPassET", password);
            Host.Tap("trLoginBtn");
            return Host.Show();
        }

        public void Dispose() => Host.Dispose();
    }
}
