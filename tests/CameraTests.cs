/*
 * Tests how camera protection is wired into the hub, using the camera test double that the shared
 * fixture registers. One test raises an access and checks that it reaches both the connected
 * client and the access history. The other toggles the protection and the camera_status setting
 * and checks that monitoring follows them. The fixture is shared by every class in the "service"
 * collection, so earlier tests may leave callbacks and settings behind.
 */
using System.Linq;
using Common.Data;
using wsDnfService.Services.Protection;
using Xunit;

namespace wsDnf.Tests
{
    /// <summary>
    /// Camera protection as the hub joins it, with a test double in place of the camera service.
    /// </summary>
    [Collection("service")]
    public class CameraTests
    {
        private readonly ServiceFixture mFixture;

        public CameraTests(ServiceFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void AnAccessIsSavedInTheHistoryAndReachesClients()
        {
            // The cast holds because the fixture registers FakeCameraService as the singleton
            // ICameraService, so this is the same instance the hub listens to.
            var camera = (FakeCameraService)mFixture.Get<ICameraService>();
            // Drops callbacks left by earlier tests, so Next returns the access raised below
            // rather than an older one.
            mFixture.Client.Clear();

            camera.RaiseAccess("/usr/bin/cheese");

            Assert.Equal("/usr/bin/cheese", mFixture.Client.Next<ProcessMetadata>().Path);
            var entry = mFixture.Server.GetCameraAccessHistory().Last();
            // The history stores the file name of the path, "cheese", as ProcessName, alongside
            // the full path.
            Assert.Equal("cheese", entry.ProcessName);
            Assert.Equal("/usr/bin/cheese", entry.Path);
        }

        [Fact]
        public void MonitoringRunsWhileProtectionAndTheCameraSettingAreBothOn()
        {
            var camera = (FakeCameraService)mFixture.Get<ICameraService>();
            var server = mFixture.Server;
            server.SetSettings(Settings.camera_status.ToString(), true);
            Assert.Equal(0, server.StartProtection().Result.StatusCode);
            Assert.True(camera.Monitoring);

            // Monitoring must stop and restart with the setting while protection stays on, with no
            // new StartProtection call.
            server.SetSettings(Settings.camera_status.ToString(), false);
            Assert.False(camera.Monitoring);

            server.SetSettings(Settings.camera_status.ToString(), true);
            Assert.True(camera.Monitoring);

            server.StopProtection().Wait();
            Assert.False(camera.Monitoring);
        }
    }
}
