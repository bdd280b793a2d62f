/*
 * Makes closing a WPF window hide it to the tray instead of ending it, and lets a left click on
 * the App.ti tray icon bring App.mw back. Enable creates an instance that is kept alive only by
 * the handlers it attaches to the window and to App.ti, so each call adds another set of handlers.
 * The constructor also gives the tray icon the "tbMenu" context menu from the first merged
 * resource dictionary.
 */
using System;
using System.Linq;
using System.Windows;
using rallalia;

namespace WindowController
{
    public class MinimizeToTray
    {
        public static void Enable(Window window)
        {
            new MinimizeToTrayInstance(window);
        }

        #region Private Class
        private class MinimizeToTrayInstance
        {
            private Window _window;

            public MinimizeToTrayInstance(Window window)
            {
                _window = window;
                _window.StateChanged += (OnStateChanged);
                _window.Closing += (OnClosing);
                App.ti.TrayLeftMouseDown += OnTrayLeftMouseDown;
                App.ti.ContextMenu =
                    (System.Windows.Controls.ContextMenu)
                    System.Windows.Application.Current.Resources.MergedDictionaries[0]["tbMenu"];
            }

            private void OnStateChanged(object sender, EventArgs e)
            {
            }
            private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
            {
                _window.WindowState = WindowState.Minimized;
                _window.ShowInTaskbar = false;
                _window.Hide();
                // Cancelling the close keeps the window object alive, so a later tray click can
                // show it again.
                e.Cancel = true;
            }

            // Left mouse button was pressed over the TaskBarIcon
            // Restore window from taskbar
            private void OnTrayLeftMouseDown(object sender, EventArgs e)
            {
                _window.ShowInTaskbar = true;
                // A tray click on a window in Normal state minimizes it; from any other state it
                // restores, activates and focuses App.mw.
                if (_window.WindowState == WindowState.Normal)
                {
                    _window.WindowState = WindowState.Minimized;
                }
                else
                {
                    App.mw.Show();

                    _window.ShowInTaskbar = true;
                    App.mw.WindowState = WindowState.Normal;
                    App.mw.Activate();
                    App.mw.Focus();
                    App.mw.Show();
                }


            }
        }
        #endregion
    }
}
