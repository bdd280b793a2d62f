// Stand-in for ChildWindow and WindowState of the WPFToolkit.Extended library, which no registry here
// serves: a window inside a window, shown with its caption above its content only while it is Open.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Windows.Controls
{
    public enum WindowState
    {
        Closed,
        Open
    }

    public class ChildWindow : HeaderedContentControl
    {
        public ChildWindow()
        {
            Visibility = Visibility.Collapsed;
        }

        public string Caption
        {
            get { return (string)Header; }
            set { Header = value; }
        }

        public WindowState WindowState
        {
            get { return (WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register("WindowState", typeof(WindowState), typeof(ChildWindow),
                new FrameworkPropertyMetadata(WindowState.Closed, OnWindowStateChanged));

        private static void OnWindowStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ChildWindow)d).Visibility = (WindowState)e.NewValue == WindowState.Open ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
