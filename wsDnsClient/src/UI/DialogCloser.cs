/*
 * Lets a view model close a WPF window through a bindable attached property: when its value
 * changes on a Window, the value is copied into the window's DialogResult, and a true value also
 * closes the window.
 */
using System.Windows;

namespace wsDnsClient.UI
{
    public static class DialogCloser
    {
  
        public static readonly DependencyProperty DialogResultProperty =
            DependencyProperty.RegisterAttached(
                "DialogResult",
                typeof(bool),
                typeof(DialogCloser),
                new PropertyMetadata(DialogResultChanged));

        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Window window)
            {
                bool result = (bool)e.NewValue;
                window.DialogResult = result;
                // The window is closed explicitly only for true; false just sets DialogResult.
                if (result)
                {
                    window.Close();
                }
            }
        }

        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
