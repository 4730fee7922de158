using System;
using System.IO;
using Common.Contract;
using VendorApi;
using wsDnfService.Services.Protection;
using Xunit;

namespace wsDnf.Tests
{
    /// <summary>
    /// Starts the service once, the way its OnStart does, on fresh databases, with the stand-in
    /// API on 127.0.0.1 and a test double in place of the camera service.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const int EnginePort = 18732;
        private readonly ApiServer mApi;
        private readonly wsDnfService.wsDnfService mService;

        public ServiceFixture()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var database in new[] { "wsdnf.db", "store.db" })
            {
                // Deleting the database files makes the service create its schema again, so every
                // run starts from empty settings and statistics.
                File.Delete(Path.Combine(folder, database));
            }

            // A GUID in the folder name keeps parallel or leftover runs from sharing list files.
            FeedFolder = Path.Combine(Path.GetTempPath(), "wsdnf-feed-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(FeedFolder);
            File.WriteAllText(Path.Combine(FeedFolder, "ws_dns_porns.txt"), "feed-listed.example\n");
            File.WriteAllText(Path.Combine(folder, "accounts.json"), "[{\"UserId\":\"u-7\",\"Name\":\"Test\",\"Email\":\"test@example.com\",\"Password\":\"secret\"}]");
            mApi = new ApiServer(18731, Path.Combine(folder, "accounts.json"), FeedFolder);
            mApi.Start();

            // Must be set before the container is built and the services start, since the engine
            // port is read from this variable.
            Environment.SetEnvironmentVariable("WSDNF_ENGINE_PORT", EnginePort.ToString());
            wsDnfService.wsDnfService.mContainer = wsDnfService.wsDnfService.BuildContainer();
            // Registered after BuildContainer and before StartServices, so this registration
            // replaces the service's own camera service before anything resolves it.
            wsDnfService.wsDnfService.mContainer.RegisterSingleton<ICameraService, FakeCameraService>();
            mService = new wsDnfService.wsDnfService();
            mService.StartServices();

            // Constructed directly, with no WCF host; it reaches the same container-held services
            // through the static mContainer.
            Server = new wsDnfService.WSDnfServer();
            Client = new RecordingCallback();
            Assert.True(((wsDnfService.WSClientService)Get<wsDnfService.IWSClientService>()).Connect(Client));
        }

        /// <summary>
        /// What WCF would call.
        /// </summary>
        public IWSDnfServer Server { get; }

        /// <summary>
        /// A client connected to the hub.
        /// </summary>
        public RecordingCallback Client { get; }

        /// <summary>
        /// The stand-in API's list folder.
        /// </summary>
        public string FeedFolder { get; }

        public T Get<T>()
        {
            return wsDnfService.wsDnfService.mContainer.GetService<T>();
        }

        public void Dispose()
        {
            // Stops the service before the API it may still be calling, then removes the temporary
            // feed folder and everything in it.
            mService.StopServices();
            mApi.Dispose();
            Directory.Delete(FeedFolder, true);
        }
    }

    /// <summary>
    /// Binds the "service" collection name to ServiceFixture, so xUnit creates one fixture for all
    /// classes in the collection and runs those classes one after another.
    /// </summary>
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
