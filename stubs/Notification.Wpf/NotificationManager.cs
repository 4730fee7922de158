// Stand-in for the Notification.Wpf package, which no registry here serves.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Notification.Wpf
{
    /// <summary>
    /// Shows toasts: a small borderless window at the bottom right of the screen that closes when
    /// its time is up or when clicked.
    /// </summary>
    public class NotificationManager
    {
        /// <summary>
        /// Shows a toast on the application's UI thread; areaName is not used by this stand-in.
        /// </summary>
        public void Show(string title, string message, NotificationType type, string areaName, TimeSpan? expirationTime)
        {
            var dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.Invoke(() => ShowToast(title, message, type, expirationTime ?? TimeSpan.FromSeconds(5)));
        }

        private static void ShowToast(string title, string message, NotificationType type, TimeSpan expiration)
        {
            var content = new StackPanel { Margin = new Thickness(12) };
            content.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, Foreground = Brushes.White });
            content.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White, Margin = new Thickness(0, 4, 0, 0) });

            var toast = new Window
            {
                Width = 320,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                ShowActivated = false,
                Background = Background(type),
                Content = content
            };
            toast.Loaded += (s, e) =>
            {
                toast.Left = SystemParameters.WorkArea.Right - toast.ActualWidth - 12;
                toast.Top = SystemParameters.WorkArea.Bottom - toast.ActualHeight - 12;
            };
            toast.MouseLeftButtonUp += (s, e) => toast.Close();

            var timer = new DispatcherTimer { Interval = expiration };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                toast.Close();
            };
            toast.Show();
            timer.Start();
        }

        private static Brush Background(NotificationType type)
        {
            switch (type)
            {
                case NotificationType.Success:
                    return Brushes.SeaGreen;
                case NotificationType.Warning:
                    return Brushes.DarkOrange;
                case NotificationType.Error:
                    return Brushes.Firebrick;
                default:
                    return Brushes.SteelBlue;
            }
        }
    }
}
