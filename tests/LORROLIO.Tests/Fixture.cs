using System;
using System.IO;
using System.Net;
using Xunit;
using LORROLIO.Communications;
using LORROLIO.Utils;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LORROLIO.Tests
{
    /// <summary>
    /// Starts the server stand-in on a free loopback port, points the proxy setting at it, and
    /// registers the test user in a fresh database, stored in the settings as the account form does.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string User = "test@example.com";
        public const string Password = "secret";
        public Stubs.Server.StubServer Server;

        public ServerFixture()
        {
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ais.sdf"));
            Server = new Stubs.Server.StubServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            Server.Start(0);
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Server.Port);
            SubscriptionService.getInstance().registerUser(User, Password);
            Settings.getSettings().UserName = User;
            Settings.getSettings().UserPassword = Password;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
