/*
 * Wraps the server's account actions (starting a trial, changing the password, activating and
 * deactivating the device) in async methods that report their outcome to the user as toast
 * notifications. Each method awaits the server call and treats a non-null result whose StatusCode
 * equals StatusCodes.Success as success. On success it shows a success toast and raises
 * NotifyOnActionCompleted. Otherwise it shows the result's error text. Exceptions are caught
 * inside each method and shown as error toasts, so awaiting callers never see a faulted task.
 */
using Common.Contract;
using Common.Data;
using System;
using System.Threading.Tasks;
using wsDnsClient.UI;

namespace wsDnsClient.Services
{
    public class AccountService : IAccountService
    {
        /// <summary>
        /// Injected once through the constructor and shared by all four actions.
        /// </summary>
        private readonly IWSDnfServer mWSDnfServer;

        public AccountService(IWSDnfServer wsDnfServer)
        {
            mWSDnfServer = wsDnfServer;
        }

        /// <summary>
        /// Raised with the service as sender and empty EventArgs, so subscribers must re-read any
        /// state they need because the event carries no result.
        /// </summary>
        public event EventHandler NotifyOnActionCompleted;

        public async Task StartTrial()
        {
            try
            {
                var result = await mWSDnfServer.StartTrial();
                // Only on success do listeners get NotifyOnActionCompleted, so they can refresh
                // account state.
                if (result != null && result.StatusCode == (int)StatusCodes.Success)
                {
                    ToastNotification.RaiseSuccess("Web Shield", "Your trial has been started successfully. Buy product after trial is over for uninterupted service.", 5);
                    NotifyOnActionCompleted?.Invoke(this, new EventArgs());
                    return;
                }

                // Unlike the other three actions, the trial failure message puts fixed text in
                // front of the server's error.
                ToastNotification.RaiseError("Web Shield", $"Failed to start trial: {result.Error}", 5);
            }
            catch (Exception ex)
            {
                ToastNotification.RaiseError("Web Shield", ex.Message ?? "", 5);
            }
        }

        /// <summary>
        /// The email, current password and new password are passed to the server unchanged, with no
        /// local validation.
        /// </summary>
        public async Task ChangePassword(string email, string password, string newPassword)
        {
            try
            {
                var result = await mWSDnfServer.ChangePassword(email, password, newPassword);
                if (result != null && result.StatusCode == (int)StatusCodes.Success)
                {
                    ToastNotification.RaiseSuccess("Web Shield", "Your password has been changed successfully.", 5);
                    NotifyOnActionCompleted?.Invoke(this, new EventArgs());
                    return;
                }

                // The server's error text is shown as is, and a null Error becomes an empty
                // message.
                ToastNotification.RaiseError("Web Shield", result.Error ?? "", 5);
            }
            catch (Exception ex)
            {
                // Only the exception's message reaches the user, and NotifyOnActionCompleted is
                // not raised.
                ToastNotification.RaiseError("Web Shield", ex.Message ?? "", 5);
            }
        }

        public async Task Activate(string email, string password)
        {
            try
            {
                var result = await mWSDnfServer.Activate(email, password);
                if (result != null && result.StatusCode == (int)StatusCodes.Success)
                {
                    ToastNotification.RaiseSuccess("Web Shield", "Your device is activated now.", 5);
                    NotifyOnActionCompleted?.Invoke(this, new EventArgs());
                    return;
                }

                ToastNotification.RaiseError("Web Shield", result.Error ?? "", 5);
            }
            catch (Exception ex)
            {
                ToastNotification.RaiseError("Web Shield", ex.Message ?? "", 5);
            }
        }

        /// <summary>
        /// Takes no credentials, because the server call acts on the current device.
        /// </summary>
        public async Task Deactivate()
        {
            try
            {
                var result = await mWSDnfServer.Deactivate();
                if (result != null && result.StatusCode == (int)StatusCodes.Success)
                {
                    ToastNotification.RaiseSuccess("Web Shield", "Device has been deactivated successfully.", 5);
                    NotifyOnActionCompleted?.Invoke(this, new EventArgs());
                    return;
                }

                ToastNotification.RaiseError("Web Shield", result.Error ?? "", 5);
            }
            catch (Exception ex)
            {
                ToastNotification.RaiseError("Web Shield", ex.Message ?? "", 5);
            }
        }
    }
}
