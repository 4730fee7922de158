/*
 * Gives the app one place to show pop-up notifications through the Notification.Wpf manager. Each
 * severity has its own static method, and all of them funnel into RaiseNotification. The manager
 * is created in the static constructor and shared by every caller, and timeouts are given in
 * seconds.
 */
using Notification.Wpf;
using System;

namespace wsDnsClient.UI
{
    class ToastNotification
    {
        /// <summary>
        /// Shared by all callers for as long as the class stays loaded.
        /// </summary>
        private static NotificationManager mNotificationManager;

        /// <summary>
        /// Initializes the <see cref="ToastNotification"/> class. Global static class constructor.
        /// </summary>
        static ToastNotification()
        {
            mNotificationManager = new NotificationManager();
        }


        public static void RaiseInformation(string title, string message, int timeout)
        {
            RaiseNotification(title, message, NotificationType.Information, timeout);
        }

        public static void RaiseWarning(string title, string message, int timeout)
        {
            RaiseNotification(title, message, NotificationType.Warning, timeout);
        }

        public static void RaiseError(string title, string message, int timeout)
        {
            RaiseNotification(title, message, NotificationType.Error, timeout);
        }

        public static void RaiseSuccess(string title, string message, int timeout)
        {
            RaiseNotification(title, message, NotificationType.Success, timeout);
        }

        private static void RaiseNotification(string title, string message, NotificationType type, int timeout)
        {
            // This guard recreates the manager if it is ever null, so Show is never called on a
            // null reference.
            if (mNotificationManager == null)
            {
                mNotificationManager = new NotificationManager();
            }
            // A null message becomes empty text, and a timeout of 5 becomes a five-second display.
            mNotificationManager.Show(title, message ?? "", type, "", TimeSpan.FromSeconds(timeout));
        }
    }
}
