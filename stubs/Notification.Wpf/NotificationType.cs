// Stand-in for the Notification.Wpf package, which no registry here serves.
namespace Notification.Wpf
{
    /// <summary>
    /// The kind of a toast; it picks the toast's colour.
    /// </summary>
    public enum NotificationType
    {
        Information,
        Success,
        Warning,
        Error
    }
}
