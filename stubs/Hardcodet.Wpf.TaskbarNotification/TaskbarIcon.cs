// Stand-in for TaskbarIcon and BalloonIcon of the Hardcodet.Wpf.TaskbarNotification library, which no
// registry here serves. H.NotifyIcon.Wpf's TaskbarIcon does the work; this adds only what rallalia
// calls under another name there.
using System.Windows;
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, (NotificationIcon)symbol);
        }

        public void HideBalloonTip()
        {
            ClearNotifications();
        }

        public static new TaskbarIcon GetParentTaskbarIcon(DependencyObject d)
        {
            return H.NotifyIcon.TaskbarIcon.GetParentTaskbarIcon(d) as TaskbarIcon;
        }
    }
}
