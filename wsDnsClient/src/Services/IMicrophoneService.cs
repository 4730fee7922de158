/*
 * Start/stop contract for a microphone monitor that reports a process id and path when use becomes
 * active or inactive.
 */
namespace wsDnsClient.Services
{
    public delegate void MicrophoneEventHandler(uint processId, string processPath);
    public interface IMicrophoneService
    {
        event MicrophoneEventHandler OnActiveEvent;
        event MicrophoneEventHandler OnInactiveEvent;
        void Start();
        void Stop();
    }
}
