// Example: the host program's part of the update check. It opens the check dialog as the control
// expects (a window whose content is a ContentControl holding the control) and closes it on the
// control's Closing event; the control runs the check and opens the update window.
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.JustTrace.AutoUpdates;

namespace UpdateCheck
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var application = new Application();
            var checkControl = new UpdateCheckInProgressControl();
            var window = new Window
            {
                Title = "Check for updates",
                SizeToContent = SizeToContent.WidthAndHeight,
                Content = new ContentControl { Content = checkControl }
            };
            checkControl.Closing += (sender, e) => window.Close();
            application.Run(window);
        }
    }
}
