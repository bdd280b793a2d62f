/*
 * A balloon for a taskbar icon that shows string details (image source, header, text, drag name,
 * interactions, comment) as dependency properties, each defaulting to an empty string. The
 * constructor hooks the icon's balloon-closing event to set isClosing, which stops hovering from
 * resetting the close timer. A click closes the balloon through its parent TaskbarIcon and, unless
 * it landed on imgClose, brings back the main window held in App.mw.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Hardcodet.Wpf.TaskbarNotification;

namespace rallalia {

    public partial class DragBalloon {

        public DragBalloon() {
            InitializeComponent();

            TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
        }

        #region properties
        public string ImageSource {
            get { return (string) GetValue(ImageProperty); }
            set {
                // Any exception thrown by SetValue is discarded, so a rejected value leaves the
                // previous image source in place.
                try {
                    SetValue(ImageProperty, value);
                } catch {
                }
            }
        }
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("ImageSource", typeof(string), typeof(DragBalloon),
                new FrameworkPropertyMetadata(""));

        public string Header {
            get { return (string) GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(DragBalloon),
                new FrameworkPropertyMetadata(""));

        public string Text {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(DragBalloon),
                new FrameworkPropertyMetadata(""));

        public string DragName {
            get { return (string) GetValue(DragNameProperty); }
            set { SetValue(DragNameProperty, value); }
        }
        public static readonly DependencyProperty DragNameProperty =
            DependencyProperty.Register("DragName", typeof(string), typeof(DragBalloon),
                new FrameworkPropertyMetadata(""));

        public string DragInteractions {
            get { return (string) GetValue(DragInteractionsProperty); }
            set { SetValue(DragInteractionsProperty, value); }
        }
        public static readonly DependencyProperty DragInteractionsProperty =
            DependencyProperty.Register("DragInteractions", typeof(string), typeof(DragBalloon),
                new FrameworkPropertyMetadata(""));

        public string Comment {
            get { return (string) GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }
        public static readonly DependencyProperty CommentProperty =
            DependencyProperty.Register("Comment", typeof(string), typeof(DragBalloon),
                new FrameworkPropertyMetadata(""));
        #endregion

        /// <summary>
        /// Set once closing begins and never cleared, so the balloon cannot be kept alive by
        /// hovering afterwards.
        /// </summary>
        private bool isClosing;

        private void OnBalloonClosing(object sender, RoutedEventArgs e) {
            // Marking the event handled stops the TaskbarIcon from closing the popup itself, so
            // the popup stays open until OnFadeOutCompleted closes it.
            e.Handled = true;
            isClosing = true;
        }

        private void imgClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            tb.CloseBalloon();
        }

        private void grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            // return if the balloon is already closing
            if (isClosing) return;

            TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
            // Restarting the close timer keeps the balloon open while the pointer is over it.
            tb.ResetBalloonCloseTimer();
        }

        private void OnFadeOutCompleted(object sender, System.EventArgs e) {
            // The direct cast assumes the balloon's parent is a Popup.
            Popup pp = (Popup)this.Parent;
            pp.IsOpen = false;
        }

        private void grid_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            var tb = TaskbarIcon.GetParentTaskbarIcon(this);
            // The balloon closes before the target check, so clicking imgClose still closes it but
            // returns without showing the main window.
            tb.CloseBalloon();

            System.Windows.Controls.Image img = e.Device.Target as System.Windows.Controls.Image;
            if (img != null && img.Name == "imgClose") return;

            App.mw.ShowInTaskbar = true;
            // Setting Normal restores a minimized main window before it is activated, focused and
            // shown.
            App.mw.WindowState = System.Windows.WindowState.Normal;
            App.mw.Activate();
            App.mw.Focus();
            App.mw.Show();
        }
    }
}
