using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using rallalia.Utils;

namespace rallalia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static TaskbarIcon ti;
        public static KeyboardHook kh;
        public static BarcodeScanner bs;
        public static MainWindow mw;
        public static string pId = Config.Read("product_id");

        /// <summary>
        /// The tray icon, keyboard hook and barcode scanner come first: MainWindow's constructor
        /// subscribes to them and assigns mw.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ti = new TaskbarIcon();
            ti.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetExecutingAssembly().Location);
            ti.ForceCreate(false);

            kh = new KeyboardHook();
            bs = new BarcodeScanner();

            new MainWindow().Show();
        }

        private void tbMenu_Exit_Click(object sender, RoutedEventArgs e)
        {
            mw.OnClode(sender, e);
        }
    }
}
