using System.Windows;
using System.Windows.Controls;

namespace rallalia.Windows
{
    /// <summary>
    /// Shows a page of the product's site inside the application.
    /// </summary>
    public class SectionViewWindow : Window
    {
        public SectionViewWindow(Window owner, string url)
        {
            this.Owner = owner;
            this.Title = owner.Title;
            this.Width = 1000;
            this.Height = 700;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            WebBrowser browser = new WebBrowser();
            this.Content = browser;
            browser.Navigate(url);
        }
    }
}
