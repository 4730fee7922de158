/*
 * Contract with one operation that changes microphone state, taking no arguments.
 */
namespace wsDnsClient.Services
{
    public interface IMicrophoneServiceHelper
    {
        void ChangeMicrophoneState();
    }
}
