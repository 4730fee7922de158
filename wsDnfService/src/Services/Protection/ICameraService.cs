/*
 * Declares a contract for enabling or disabling the system camera, starting and stopping
 * monitoring, and reporting camera access through a string event.
 */
using System;

namespace wsDnfService.Services.Protection
{
    public interface ICameraService
    {
        event Action<string> OnCameraAccess;
        void EnableSystemCamera();
        void DisableSystemCamera();
        void StartMonitoring();
        void StopMonitoring();
    }
}
