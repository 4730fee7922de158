using System;
using wsDnfService.Services.Protection;

namespace wsDnf.Tests
{
    /// <summary>
    /// Test double for the camera service: records whether monitoring runs and raises accesses.
    /// </summary>
    public class FakeCameraService : ICameraService
    {
        public event Action<string> OnCameraAccess;

        public bool Monitoring { get; private set; }

        public void EnableSystemCamera()
        {
        }

        public void DisableSystemCamera()
        {
        }

        public void StartMonitoring() => Monitoring = true;

        public void StopMonitoring() => Monitoring = false;

        public void RaiseAccess(string path) => OnCameraAccess?.Invoke(path);
    }
}
