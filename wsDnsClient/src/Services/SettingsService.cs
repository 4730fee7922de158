/*
 * Forwards settings reads and writes to the server and turns failures into user-facing messages
 * plus a return value the caller can store directly. The bool overload returns the value the
 * setting should now hold, while the object overload returns only whether the write succeeded.
 */
using Common.Contract;
using Common.Data;
using System;
using System.Windows;
using wsDnsClient.UI;

namespace wsDnsClient.Services
{
    public class SettingsService : ISettingsService
    {
        private readonly IWSDnfServer mWSDnfServer;

        public SettingsService(IWSDnfServer wsDnfServer)
        {
            mWSDnfServer = wsDnfServer;
        }

        public bool SetSettings(string name, bool value)
        {
            // Assumes the toggle was flipped before the call, so the old value is the opposite of
            // the new one. On failure this is returned, so a bound checkbox springs back.
            var previousValue = !value;

            try
            {
                var result = mWSDnfServer.SetSettings(name, value);
                if (result.StatusCode != (int)StatusCodes.Success)
                {
                    // A failure reported by the server opens a blocking message box, whereas an
                    // exception shows a toast.
                    MessageBox.Show(result.Error, "Web Shield", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return previousValue;
                }
                return value;
            }
            catch(Exception ex) 
            {
                ToastNotification.RaiseError("Web Shield", ex.Message ?? "", 5);
                return previousValue;
            }
        }

        public bool SetSettings(string name, object value)
        {
            try
            {
                var result = mWSDnfServer.SetSettings(name, value);
                if (result.StatusCode != (int)StatusCodes.Success)
                {
                    // This overload reports server failures as a toast, unlike the bool overload's
                    // message box.
                    ToastNotification.RaiseError("Web Shield", result.Error, 5);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ToastNotification.RaiseError("Web Shield", ex.Message ?? "", 5);
                return false;
            }
        }

        public SettingsMetadata GetSettings()
        {
            // Not wrapped in a try/catch, so any exception from the server reaches the caller.
            return mWSDnfServer.GetSettings();
        }
    }
}
