using AccordionControlLibrary;
using rallalia.AppUpdater;
using rallalia.Utils;
using rallalia.Windows;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using MethodInvoker = System.Windows.Forms.MethodInvoker;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml;

namespace rallalia
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private  Updater updater;
        string _manifestUrl = @"http://app-host.example/rallalia/m/Manifest.xml";
        string _publicKeyXml = @"<RSAKeyValue><Modulus>3quOnOzXhMhR/GuRHd4AuHaGnfrYgPLZ0q4zmQW1ARsFk59B/aS8MmjPLGQjh7ISRD536ENqhgJmIUYWz4gd/D+8CEliOcciIhykd9C127SgrFK4twzDfGhOcQdbPvctcU/YB3NNgRF61/n9XgLRC2FhW5c2jzcYJASvTuKomWc=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public delegate void UpdateUIDelegete(int drugID);
        
        ArrayList barcodeArr = new ArrayList();
        System.Timers.Timer tm = new System.Timers.Timer();
        System.Timers.Timer utm = new System.Timers.Timer();
        //Barcode Scanner Logger Flags
        bool validBarcodeChar;
        double curDistance = 500;
        string curValue;
        DateTime curTime = DateTime.Now;
        double prevDistance = 1000;
        string prevValue;

        string curBarcode = "";
        string prevBarcode = "";

        XmlDocument xdoc;
        DateTime prevTime = DateTime.Now.AddSeconds(-10);
        DataSet dsData;

        public bool IsMasterLicense = false;
        public bool IsValidLicense = false;

        public MainWindow()
        {
            InitializeComponent();

            SetTitle();

            if (Config.Read("frun") == "0")
            {
                SetStartUpRegistryValue();
            }

            if (!string.IsNullOrEmpty(rallalia.Utils.Config.Read("key")))
            {
                this.IsValidLicense = true;
            }

            dsData = new DataSet();

            #region +DataTables
            DataTable tblDrugs = new DataTable("drugs");
            DataTable tblSections = new DataTable("sections");
            DataTable tblInteractions = new DataTable("interactions");

            tblDrugs.Columns.AddRange(new DataColumn[] { 
                new DataColumn("id", typeof(int)), 
                new DataColumn("name", typeof(string)),
                new DataColumn("barcode", typeof(string))});

            tblDrugs.PrimaryKey = new DataColumn[] { tblDrugs.Columns["id"] };
            tblDrugs.Columns["id"].AutoIncrement = true;
            tblDrugs.Columns["id"].AllowDBNull = false;
            tblDrugs.Columns["id"].AutoIncrementSeed = 1;
            tblDrugs.Columns["id"].Unique = true;

            tblSections.Columns.AddRange(new DataColumn[] { 
                new DataColumn("id", typeof(int)), 
                new DataColumn("drug_id", typeof(int)),
                new DataColumn("code", typeof(string)), 
                new DataColumn("title", typeof(string)), 
                new DataColumn("xaml", typeof(string)) });

            tblSections.PrimaryKey = new DataColumn[] { tblSections.Columns["id"] };
            tblSections.Columns["id"].AutoIncrement = true;
            tblSections.Columns["id"].AllowDBNull = false;
            tblSections.Columns["id"].AutoIncrementSeed = 1;
            tblSections.Columns["id"].Unique = true;
            tblSections.Columns["drug_id"].AllowDBNull = false;

            tblInteractions.Columns.AddRange(new DataColumn[] { 
                new DataColumn("id", typeof(int)), 
                new DataColumn("drug_id", typeof(int)),
                new DataColumn("interaction_id", typeof(int)), 
                new DataColumn("name", typeof(string)) });

            tblInteractions.PrimaryKey = new DataColumn[] { tblInteractions.Columns["id"] };
            tblInteractions.Columns["id"].AutoIncrement = true;
            tblInteractions.Columns["id"].AllowDBNull = false;
            tblInteractions.Columns["id"].AutoIncrementSeed = 1;
            tblInteractions.Columns["id"].Unique = true;

            dsData.Tables.AddRange(new DataTable[] { 
                tblDrugs, 
                tblSections,
                tblInteractions
            });
            #endregion

            #region +Relations
            dsData.Relations.Add("drugs_sections", tblDrugs.Columns["id"], tblSections.Columns["drug_id"]);
            dsData.Relations.Add("drugs_interactions", tblDrugs.Columns["id"], tblInteractions.Columns["drug_id"]);
            #endregion    
        
            tm.Elapsed += new System.Timers.ElapsedEventHandler(tm_Elapsed);
            tm.Interval = 100;
            tm.Enabled = false;
            tm.AutoReset = false;

            WindowController.MinimizeToTray.Enable(this);

            App.mw = this;

            App.kh.KeyIntercepted += new KeyboardHook.KeyboardHookEventHandler(kh_KeyIntercepted);
            App.bs.BarcodeScanned += new BarcodeScanner.BarcodeScannedEventHandler(OnBarcodeScanned);

            updater = new Updater(_manifestUrl, _publicKeyXml); 
        }

        private void SetTitle()
        {
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();

            System.Reflection.AssemblyTitleAttribute _titleAttribute = (System.Reflection.AssemblyTitleAttribute)System.Attribute.GetCustomAttribute(_assembly, typeof(System.Reflection.AssemblyTitleAttribute));

            this.Title = _titleAttribute.Title + " v" + _assembly.GetName().Version.ToString();
        }

        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            CheckMasterLicense();

            if (string.IsNullOrEmpty(rallalia.Utils.Config.Read("key")))
            {
                LoginWindow.WindowState = Microsoft.Windows.Controls.WindowState.Open;
            }
            else
            {
                LoginWindow.WindowState = Microsoft.Windows.Controls.WindowState.Closed;

                CheckValidLicense();
            }

            ///Updater 60min
            utm.Interval = (1000 * 60) * 60;
            utm.Enabled = true;
            utm.AutoReset = true;
            utm.Elapsed += new ElapsedEventHandler((o, ev) =>
            {
                updater.wantUpdate = null;
                updater.checkForUpdate();
            });
            
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            switch ((sender as MenuItem).Name)
            {
                case "mnuSavesSearch":
                    UI.FLink("saved_sections_list.php");
                    break; 
                case "mnuSearch":
                    this.SearchWindow.WindowState = Microsoft.Windows.Controls.WindowState.Open;
                    break;
                #region +Book Search
                case "mnu_sB1":
                    {
                        UI.FLink("search.php?book_select=B1");
                        break;
                    }
                #endregion
                #region +Book Search
                case "mnu_sB2":
                    {
                        UI.FLink("search.php?book_select=B2");
                        break;
                    }
                #endregion
                #region +Book Search
                case "mnu_sB3":
                    {
                        UI.FLink("search.php?book_select=B3");
                        break;
                    }
                #endregion
                #region +Book Search
                case "mnu_sB4":
                    {
                        UI.FLink("search.php?book_select=B4");
                        break;
                    }
                #endregion
                #region +Book Search
                case "mnu_sB5":
                    {
                        UI.FLink("search.php?book_select=B5");
                        break;
                    }
                #endregion
                #region +Book Search
                case "mnu_sB6":
                    {
                        UI.FLink("search.php?book_select=B6");
                        break;
                    }
                #endregion
                case "mnuDrugs":
                    UI.FLink("list_drugs.php");
                    break;
                case "mnuSubst":
                    UI.FLink("list_subst.php");
                    break;
                case "mnuFoods":
                    UI.FLink("list_foods.php");
                    break;
                case "mnuSymptoms":
                    UI.FLink("list_symptoms.php");
                    break;
                case "mnuAccount":
                    UI.FLink("account.php");
                    break;
                case "mnuFaqs":
                    UI.FLink("faq.php?cat_id=2");
                    break;
                case "mnuAppSettings":
                    this.SettingsWindow.WindowState = Microsoft.Windows.Controls.WindowState.Open;
                    break;
                case "mnuUpdates":
                    updater.wantUpdate = null;
                    updater.checkForUpdate();
                    break;
                case "mnuLogin":
                    this.LoginWindow.WindowState = Microsoft.Windows.Controls.WindowState.Open;
                    break;
                    case "mnuAppDeactivate":
                     if (MessageBox.Show("Πρόκειται να απενεργοποιήσετε το κλειδί εφαρμογής.\nΘέλετε να συνεχίσετε;", "Δήλωση εφαρμογής", MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes)
                     {
                         this.DeactivateAppLicense();
                     }
                     break;
                case "mnuAbout":
                     rallalia.AboutWindow abMessage = new AboutWindow(App.mw);
                     abMessage.ShowDialog();
                    break;
                    
            }
        }

        public void OnBarcodeScanned(object sender, BarcodeScanner.barcodeScannedArgs e)
        {
            if ((!e.barcode.Contains("280")) && (e.barcode.Length < 13))
                return;

            if (!this.IsValidLicense)
            {
                App.ti.HideBalloonTip();
                App.ti.ShowBalloonTip("Φ-Αναζήτηση", string.Format("Δεν έχετε εισάγει τα στοιχεία πρόσβασης.\nΠαρακαλώ κάντε της απαραίτητες ενέργειες και ξαναπροσπαθήστε."), Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Error);
                return;
            }

            curBarcode = e.barcode;

            Trace.WriteLine(String.Format("BarcodeScanned: {0}", curBarcode), "Trace");

            try
            {
                System.Data.DataRow[] curDataRow = dsData.Tables["drugs"].Select(String.Format("barcode='{0}'", curBarcode.Replace("'", "''")));

                //if not exists 
                if (curDataRow.Length == 0)
                {
                    this.Dispatcher.Invoke(new MethodInvoker(() =>
                    {
                        this.proStatus.Visibility = System.Windows.Visibility.Visible;
                    }), null);
                    
                    BackgroundWorker bgFetchWorker = new BackgroundWorker();
                    bgFetchWorker.DoWork += new DoWorkEventHandler(BarcodeFetchData);
                    bgFetchWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BarcodeFetchDataCompleted);
                    this.Dispatcher.Invoke(new MethodInvoker(() => bgFetchWorker.RunWorkerAsync(curBarcode)), null);
                }
                else
                {
                    this.Dispatcher.Invoke(new MethodInvoker(() =>
                    {
                        SetItFirst(curDataRow);
                    }), null);                    
                }
                
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.Message, "Ex");
            }

        }

        public void BarcodeFetchData(object o, DoWorkEventArgs e)
        {
            Trace.WriteLine(String.Format("Fetch Data: {0}", e.Argument), "Trace");

            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            e.Result = Tuple.Create((string)e.Argument, xdoc);
            try
            {               
                HttpWebRequest _request = (HttpWebRequest)WebRequest.Create(Config.Read("site") + Config.Read("fpath") + string.Format("app.php?action=getres&b={0}&key={1}&product_id={2}", e.Argument, Crypto.GetMD5Hash((Crypto.DecryptStringAES(Config.Read("key"), "YOUR_AES_PASSPHRASE").Replace("-", "").ToLower() + "YOUR_AES_PASSPHRASE" + App.pId)), App.pId));
                _request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                _request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                using (WebResponse response = _request.GetResponse())
                    xdoc.Load(response.GetResponseStream());
            }
            catch (System.Net.WebException exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message);
            }
            finally
            {
                this.Dispatcher.Invoke(new MethodInvoker(() =>
                {
                    this.proStatus.Visibility = System.Windows.Visibility.Hidden;
                }), null);
            }
        }

        public void BarcodeFetchDataCompleted(object o, RunWorkerCompletedEventArgs e)
        {
            XmlDocument xdoc = null;
            try
            {
                string curBarcode = ((Tuple<string, XmlDocument>)e.Result).Item1;
                xdoc = ((Tuple<string, XmlDocument>)e.Result).Item2;
                //Good Data
                if (xdoc.DocumentElement.Attributes["code"].Value == "1")
                {
                    dsData.Tables["drugs"].Rows.Add(new object[] {
                            null,                                                                                               
                            xdoc.SelectSingleNode("/res/search").Attributes["dragname"].Value,
                            curBarcode
                        });
                    //Get Added Row
                    int curID = (int)dsData.Tables["drugs"].GetChanges(DataRowState.Added).Rows[0]["id"];
                    //Accept Added Rows
                    dsData.Tables["drugs"].AcceptChanges();

                    //Add Results
                    XmlNodeList xmlResults = xdoc.SelectSingleNode("/res/sresults").ChildNodes;

                    foreach (XmlNode sr in xmlResults)
                    {
                        dsData.Tables["sections"].Rows.Add(new object[] { 
                            null,
                            curID,
                            sr.Attributes["code"].Value,
                            sr.Attributes["title"].Value,
                            sr.SelectSingleNode("xaml").InnerXml
                        });
                    }

                    //Add Interactions
                    if (xdoc.SelectSingleNode("/res/search").Attributes["type"].Value == "interaction")
                    {
                        xmlResults = xdoc.SelectSingleNode("/res/interactions").ChildNodes;

                        foreach (XmlNode ir in xmlResults)
                        {
                            dsData.Tables["interactions"].Rows.Add(new object[] { 
                                null,
                                curID,
                                ir.Attributes["id"].Value,
                                ir.Attributes["name"].Value
                            });
                        }
                    }

                    prevBarcode = curBarcode;

                    this.Dispatcher.Invoke(new UpdateUIDelegete(this.UpdateUI), curID);
                }
                /////---------- BAD RESPONCE ----------/////
                else
                {
                    this.Dispatcher.Invoke(new MethodInvoker(() =>
                    {
                        this.proStatus.Visibility = System.Windows.Visibility.Hidden;
                    }), null); 
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.WriteLine(exception.Message, "BRequest");
            }

            xdoc = null;
        }

        private void UpdateUI(int DrugID)
        {
            DataRow curDataRow = dsData.Tables["drugs"].Rows.Find(DrugID);

            ShowScanBallon(curDataRow);

            Expander newExpander = new Expander();
            newExpander.Style = (System.Windows.Style)this.FindResource("DragExpander");
            newExpander.Expanded += new RoutedEventHandler(MainExpander_Expanded);
            newExpander.Collapsed += new RoutedEventHandler(MainExpander_Collapsed);
            newExpander.DragID = DrugID;
            newExpander.Header = curDataRow["name"].ToString();
            
            foreach (UIElement e in MainAccordion.Children)
            {
                if (e is Expander)
                {
                    (e as Expander).IsExpanded = false;
                } 
            }
            
            if (MainAccordion.Children.Count > 50)
            {
                ClearOldUI((MainAccordion.Children[MainAccordion.Children.Count - 1] as Expander));
            }

            newExpander.IsExpanded = true;
            MainAccordion.Children.Insert(0, newExpander);
            newExpander = null;

            proStatus.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Clears old UI info for specified Expander (Dispose)
        /// </summary>
        /// <param name="ex">Expander Control</param>
        public void ClearOldUI(Expander ex)
        {
             DataRow[] curDataRow = dsData.Tables["drugs"].Select("id = " + ex.DragID);

             foreach (DataRow row in curDataRow)
             {
                 row.Delete();
             }

             //Accept Changes
             dsData.Tables["drugs"].AcceptChanges();
             dsData.Tables["sections"].AcceptChanges();

             Trace.WriteLine("ROWS drugs:" + dsData.Tables["drugs"].Rows.Count);
             Trace.WriteLine("ROWS sections:" + dsData.Tables["sections"].Rows.Count);

             ex.Expanded -= new RoutedEventHandler(MainExpander_Expanded);
             ex.Collapsed -= new RoutedEventHandler(MainExpander_Collapsed);
             //Removed from UIElements
             MainAccordion.Children.Remove(ex);
             ex = null;
             curDataRow = null;       
        }

        public void SetItFirst(System.Data.DataRow[] rd)
        {
            Expander curExpand = null;
            foreach (Expander e in MainAccordion.Children)
            {
                if (e.DragID == (int)rd[0]["id"])
                {
                    curExpand = e;
                }
            }

            try
            {
                MainAccordion.Children.Remove(curExpand);
                MainAccordion.Children.Insert(0, curExpand);
                (MainAccordion.Children[0] as Expander).IsExpanded = true;

                ShowScanBallon(rd[0]);
            }
            catch (Exception)
            {
            }

            
        }

        /// <summary>
        /// Shows Baloooooon
        /// </summary>
        /// <param name="curDataRow"></param>
        private void ShowScanBallon(System.Data.DataRow curDataRow)
        {
            DataRow[] curDataRowResult = dsData.Tables["interactions"].Select("drug_id = " + curDataRow["id"].ToString(), "name ASC");

            if (Convert.ToBoolean(Convert.ToInt32(Config.Read("scan_ballon_enabled"))))
            {
                try
                {
                    DragBalloon b = new DragBalloon();
                    b.Header = "Φ-Αναζήτηση";
                    b.Text = "Βρέθηκαν αποτελέσματα για το: ";
                    b.DragName = curDataRow["name"].ToString();
                    b.Comment = "Πατήστε εδώ για περισσότερες πληροφορίες.";
                    int balloonHeight = 160;
                    if (curDataRowResult.Count() == 0)
                    {
                        b.Height = balloonHeight;
                        b.ImageSource = "/Images/Info1.png";
                        b.CriticalInteractions.Visibility = System.Windows.Visibility.Hidden;
                        b.Interactions.Visibility = System.Windows.Visibility.Hidden;
                    }
                    else
                    {
                        b.ImageSource = "/Images/Bomb.png";
                        b.CriticalInteractions.Visibility = System.Windows.Visibility.Visible;
                        b.Interactions.Visibility = System.Windows.Visibility.Visible;
                        string interactTmpVal = "";
                        int i = 0;
                        foreach (System.Data.DataRow r in curDataRowResult)
                        {
                            if (i > 1)
                                break;
                            interactTmpVal += (r)["name"].ToString() + Environment.NewLine;
                            balloonHeight += 28;
                            i++;
                        }
                        b.Height = balloonHeight;
                        b.DragInteractions = interactTmpVal;
                    }

                    App.ti.ShowCustomBalloon(b, PopupAnimation.Scroll, Convert.ToInt32(Config.Read("scan_ballon_auto_close_sec")) * 1000);
                }
                catch (Exception ext)
                {
                    Trace.WriteLine(ext.Message);
                }
            }
        }

        private void MainExpander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander ex = (sender as Expander);
            //Fix for scroll when expanded or collapsed from click
            MainContentStackPanel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            MainContentScroller.ScrollToVerticalOffset(0);

            Trace.WriteLine("MainExpander_Expanded With DragID: " + ex.DragID, "Trace");

            #region +Content SectionsList
            ListBox contentList = new ListBox();
            DataRow[] drows = dsData.Tables["sections"].Select("drug_id=" + ex.DragID, "id ASC");
            ListBoxItem lbItem;
             
            foreach (DataRow r in drows)
            {
                lbItem = new ListBoxItem();
                lbItem.Content = r["title"];
                lbItem.SectionCode = r["code"].ToString();
                lbItem.Selected += new RoutedEventHandler(SectionListItem_Selected);
                contentList.Items.Add(lbItem);
                lbItem = null;
            }

            ex.Content = contentList;
            #endregion

            #region +Results
            MainContentStackPanel.Children.Clear();

            foreach (DataRow r in drows)
            {
                using (MemoryStream mStream = new MemoryStream())
                {
                    byte[] arrayBytes = System.Text.Encoding.UTF8.GetBytes((r)["xaml"].ToString());
                    mStream.Write(arrayBytes, 0, arrayBytes.Length);
                    mStream.Position = 0;

                    StackPanel sp = new StackPanel();
                    sp.SectionCode = r["code"].ToString();
                    sp.Style = (System.Windows.Style)this.FindResource("ResultsBlockContainer");

                    System.Windows.Controls.TextBlock tbHead = new System.Windows.Controls.TextBlock(new Run((r)["title"].ToString()));
                    tbHead.Style = (System.Windows.Style)this.FindResource("ResultsBlockHeader");
                    System.Windows.Controls.Border brd = new System.Windows.Controls.Border();
                    brd.Child = tbHead;
                    brd.Style = (System.Windows.Style)this.FindResource("ResultsBorder");
                    sp.Children.Add(brd);

                    System.Windows.Controls.FlowDocumentScrollViewer ft = new System.Windows.Controls.FlowDocumentScrollViewer();                    
                    ft.Style = (System.Windows.Style)this.FindResource("ResultsFlowDocumentScrollViewer");
                    ft.Document = (FlowDocument)XamlReader.Load(mStream);
                    sp.Children.Add(ft);
                    
                    MainContentStackPanel.Children.Add(sp);
                    
                    arrayBytes = null;

                    tbHead = null;
                    brd = null;
                    ft = null;
                    sp = null;
                    
                    mStream.Close();
                    mStream.Dispose();

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
            }
            #endregion
        }

        private void MainExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            Expander ex = (sender as Expander);
            Trace.WriteLine("MainExpander_Collapsed With DragID: " + ex.DragID, "Trace");
            
            ListBox lb = ex.Content as ListBox;
            /* Untie EventsHandlers & Clear ListBoxEx*/
            foreach (ListBoxItem lbi in lb.Items)
            {
                lbi.Selected -= new RoutedEventHandler(SectionListItem_Selected);
            }
            lb.Items.Clear();
            lb = null;
            ex.Content = null;            
        }

        public void kh_KeyIntercepted(KeyboardHook.KeyboardHookEventArgs e)
        {
            string _keyValue = e.KeyName;

            if ((e.KeyCode >= 48 && e.KeyCode <= 57) || (e.KeyCode >= 96 && e.KeyCode <= 105))
            {
                _keyValue = _keyValue[_keyValue.Length - 1].ToString();
            }

            if (Char.IsNumber(_keyValue, 0))
            {
                validBarcodeChar = true;
            }
            else
            {
                validBarcodeChar = false;
            }


            curDistance = (DateTime.Now - prevTime).TotalMilliseconds;
            curTime = DateTime.Now;
            curValue = _keyValue;

            if (curDistance < Convert.ToInt32(Config.Read("barcode_scan_char_time")) && validBarcodeChar)
            {
                if (prevDistance > Convert.ToInt32(Config.Read("barcode_scan_char_time")))
                {
                    barcodeArr.Add(prevValue);
                }

                barcodeArr.Add(curValue);
                tm.Stop();
                tm.Start();
            }

            prevDistance = (curTime - prevTime).TotalMilliseconds;
            prevTime = curTime;
            prevValue = curValue;

        }

        public void tm_Elapsed(object sender, ElapsedEventArgs e)
        {
            if ((barcodeArr.Count) >= 8)
            {
               App.bs.BarcodeScannedFire(barcodeArr);
            }
            barcodeArr.Clear();
        }

        /// <summary>
        /// Current Expander Section Content sections selected
        /// </summary>
        /// <param name="sender">ListBoxItem(Content/String)(SectionCode/String)</param>
        /// <param name="e">EventArgs</param>
        private void SectionListItem_Selected(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine((sender as ListBoxItem).SectionCode);            

            foreach (var uiElement in MainContentStackPanel.Children)
            {
                StackPanel customUserControl = uiElement as StackPanel;
                if (customUserControl != null)
                {
                    if ((sender as ListBoxItem).SectionCode == customUserControl.SectionCode)
                    {
                        ScrollToUserControl(customUserControl);
                    }
                }
            }            
        }

        private void ScrollToUserControl(StackPanel uc)
        {
            double offset = 0;

            for (int i = 0; i < MainContentStackPanel.Children.Count; i++)
            {
                if (MainContentStackPanel.Children[i] as StackPanel == uc)
                {
                    break;
                }

                offset += (MainContentStackPanel.Children[i] as StackPanel).ActualHeight + 20;
            }

            this.MainContentScroller.UpdateLayout();

            this.MainContentScroller.ScrollToVerticalOffset(offset);

        }

        /// <summary>
        /// Force links to open on External Browser
        /// </summary>
        /// <param name="sender">Hyperlink</param>
        /// <param name="e">Event Arguments</param>
        private void OnNavigationRequest(object sender, RequestNavigateEventArgs e)
        {
          rallalia.Utils.UI.FLink(e.Uri.ToString(), false);
          e.Handled = true;
        }

        public void OnClode(object sender, RoutedEventArgs e)
        {
            App.ti.Dispose();
            App.kh.Dispose();
            App.bs.Dispose();
            App.ti = null; App.kh = null; App.bs = null;

            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            
            for (int i = 0; i < Application.Current.Windows.Count; i++)
            {
                Trace.WriteLine(i);
                Application.Current.Windows[i].Close();
            }

            Dispatcher.InvokeShutdown();
            Application.Current.Shutdown();
        }

        public void DeactivateAppLicense()
        {
            BackgroundWorker _bw = new BackgroundWorker();

            _bw.DoWork += new DoWorkEventHandler((o, ew) =>
            {
                xdoc = new XmlDocument();

                try
                {
                    using (XmlReader reader = XmlReader.Create(string.Format(Config.Read("site") + Config.Read("fpath") + "app.php?action=deactivate&type=app&key={0}&product_id={1}",
                        Crypto.GetMD5Hash((Crypto.DecryptStringAES(Config.Read("key"), "YOUR_AES_PASSPHRASE").Replace("-", "").ToLower() + "YOUR_AES_PASSPHRASE" + App.pId)), App.pId),
                        new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                    {
                        xdoc.Load(reader);
                    }
                }
                catch (System.Net.WebException webexception)
                {
                    Trace.WriteLine(webexception.Message);
                    
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception.Message);
                }

            });

            _bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((o, ew) =>
            {
                if (xdoc.DocumentElement.Attributes["code"].Value == "1")
                {
                    if (!string.IsNullOrEmpty(xdoc.DocumentElement.Attributes["msg"].Value))
                    {
                        MessageBox.Show(xdoc.DocumentElement.Attributes["msg"].Value, "Δήλωση εφαρμογής", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                    rallalia.Utils.Config.UpdateKey("key", "");
                    this.IsValidLicense = false;
                }
                else
                {
                    MessageBox.Show(xdoc.DocumentElement.Attributes["msg"].Value, "Δήλωση εφαρμογής", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            });

            _bw.RunWorkerAsync();

        }
        
        /// <summary>
        /// Checks if the stored app license key is a master key
        /// </summary>
        /// <returns>Boolean</returns>
        public bool CheckMasterLicense()
        {
            bool res = false;

            try
            {
                string key = Crypto.DecryptStringAES(rallalia.Utils.Config.Read("key"), "YOUR_AES_PASSPHRASE");

                if (!string.IsNullOrEmpty(key) && key.Replace("-", "").Substring(0, 1).ToUpper() == "M")
                {
                    res = true;
                    this.IsMasterLicense = true;
                }
            }
            catch (Exception)
            {
                
            }


            return res;
        }

        public void CheckValidLicense()
        {
            BackgroundWorker _bw = new BackgroundWorker();

            _bw.DoWork += new DoWorkEventHandler((o, ew) =>
            {
                xdoc = new XmlDocument();

                try
                {
                    using (XmlReader reader = XmlReader.Create(string.Format(Config.Read("site") + Config.Read("fpath") + "app.php?action=check&type=app&key={0}&product_id={1}",
                        Crypto.GetMD5Hash((Crypto.DecryptStringAES(Config.Read("key"), "YOUR_AES_PASSPHRASE").Replace("-", "").ToLower() + "YOUR_AES_PASSPHRASE" + App.pId)), App.pId),
                        new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                    {
                        xdoc.Load(reader);
                    }
                }
                catch (System.Net.WebException webexception)
                {
                    Trace.WriteLine(webexception.Message);

                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception.Message);
                }

            });

            _bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((o, ew) =>
            {
                if (xdoc.DocumentElement.Attributes["code"].Value == "0")
                {
                    LoginWindow.WindowState = Microsoft.Windows.Controls.WindowState.Open;

                    MessageBox.Show(xdoc.DocumentElement.Attributes["msg"].Value, "Κλειδί εφαρμογής", MessageBoxButton.OK, MessageBoxImage.Hand);
                    this.IsMasterLicense = false;
                    this.IsValidLicense = false;
                }
                else
                {
                    this.IsValidLicense = true;
                }
            });

            _bw.RunWorkerAsync();
        }

        public bool SetStartUpRegistryValue()
        {
            bool result = false;
            try
            {
                rallalia.Utils.UI.SetAutoStartRegistry("rallalia", System.Reflection.Assembly.GetExecutingAssembly().Location);

                if (Config.Read("frun") == "0")
                {
                    Config.UpdateKey("frun", "1");
                }

                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                MessageBox.Show("Παρουσιάστηκε πρόβλημα κατά την διαδικασία ορισμού της εφαρμογής για αυτόματη εκκίνηση με το λειτουργικό σύστημα.\n\n" + ex.Message, "Σφάλμα εκκίνησης", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                Trace.WriteLine(String.Format("Can't set reg value: {0}", ex.Message));
            }

            return result;
        }

        private void SearchWindow_OK_Click(object sender, RoutedEventArgs e)
        {
            string[] sep = new string[0];
            string[] rallaliaArr = this.SearchWindow_txtBarcode.Text.Split(sep, StringSplitOptions.None);

            App.bs.BarcodeScannedFire(new ArrayList(rallaliaArr.ToArray()));
            this.SearchWindow.WindowState = Microsoft.Windows.Controls.WindowState.Closed;
        }

        private void SearchWindow_Cansel_Click(object sender, RoutedEventArgs e)
        {
            this.SearchWindow.WindowState = Microsoft.Windows.Controls.WindowState.Closed;
        }

        private void SearchWindow_txtBarcode_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Convert.ToBoolean(e.NewValue))
            {
                this.SearchWindow_txtBarcode.Text = "";
                this.SearchWindow_txtBarcode.Focus();
            }
        }

        private void SettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.chkScanBallonEnabled.IsChecked = Convert.ToBoolean(Convert.ToInt32(Config.Read("scan_ballon_enabled")));
            this.spiScanBallonAutoCloseSec.Value = Convert.ToInt32(Config.Read("scan_ballon_auto_close_sec"));
            this.spiScanBallonAutoCloseSec.Text = Config.Read("scan_ballon_auto_close_sec");            
            SettingsWindow_chkAutoStartWithWindows.IsChecked = UI.IsSetAutoStartRegistry("rallalia");
            this.spiBarcodeCharTime.Value = Convert.ToInt32(Config.Read("barcode_scan_char_time"));
        }

        private void SettingsWindow_OK_Click(object sender, RoutedEventArgs e)
        {
            this.spiScanBallonAutoCloseSec.Value = this.spiScanBallonAutoCloseSec.Value < this.spiScanBallonAutoCloseSec.Minimum ? this.spiScanBallonAutoCloseSec.Minimum : this.spiScanBallonAutoCloseSec.Value;
            this.spiScanBallonAutoCloseSec.Value = this.spiScanBallonAutoCloseSec.Value > this.spiScanBallonAutoCloseSec.Maximum ? this.spiScanBallonAutoCloseSec.Maximum : this.spiScanBallonAutoCloseSec.Value;

            this.spiBarcodeCharTime.Value = this.spiBarcodeCharTime.Value < this.spiBarcodeCharTime.Minimum ? this.spiBarcodeCharTime.Minimum : this.spiBarcodeCharTime.Value;
            this.spiBarcodeCharTime.Value = this.spiBarcodeCharTime.Value > this.spiBarcodeCharTime.Maximum ? this.spiBarcodeCharTime.Maximum : this.spiBarcodeCharTime.Value;

            Config.UpdateKey("scan_ballon_enabled", Convert.ToString(Convert.ToInt32(this.chkScanBallonEnabled.IsChecked)));
            Config.UpdateKey("scan_ballon_auto_close_sec", Convert.ToString(this.spiScanBallonAutoCloseSec.Value));
            Config.UpdateKey("barcode_scan_char_time", Convert.ToString(this.spiBarcodeCharTime.Value));

            if (SettingsWindow_chkAutoStartWithWindows.IsChecked.Value)
            {
                SetStartUpRegistryValue();
            }
            else
            {
                UI.RemoveAutoStartRegistry("rallalia");
            }

            this.SettingsWindow.WindowState = Microsoft.Windows.Controls.WindowState.Closed;
        }

        private void SettingsWindow_Cansel_Click(object sender, RoutedEventArgs e)
        {
            this.SettingsWindow.WindowState = Microsoft.Windows.Controls.WindowState.Closed;
        }

        private void LoginWindow_txtKey_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Convert.ToBoolean(e.NewValue))
            {
                try
                {
                    this.txtKey.Text = Crypto.DecryptStringAES(Config.Read("key"), "YOUR_AES_PASSPHRASE");
                }
                catch (Exception)
                {
                    this.txtKey.Text = "";
                }
            }
        }

        private void LoginWindow_OK_Click(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(this.txtKey.Text))
            {
                MessageBox.Show("Τα στοιχεία εισόδου σας δεν είναι έγκυρα!\nΠαρακαλώ δοκιμάστε ξανά.", "Στοιχεία Πρόσβαση", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            this.btnLoginOk.IsEnabled = false;

            BackgroundWorker _bw = new BackgroundWorker();

            _bw.DoWork += new DoWorkEventHandler((o, ew) =>
            {
                this.Dispatcher.Invoke(new MethodInvoker(() =>
                    {
                        this.proLoginStatus.Visibility = System.Windows.Visibility.Visible;

                        xdoc = new XmlDocument();

                        try
                        {
                            using (XmlReader reader = XmlReader.Create(string.Format(Config.Read("site") + Config.Read("fpath") + "app.php?action=register&type=app&key={0}&product_id={1}",
                                Crypto.GetMD5Hash((this.txtKey.Text.Replace("-", "").ToLower() + "YOUR_AES_PASSPHRASE" + App.pId)), App.pId),
                                new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                            {
                                xdoc.Load(reader);
                            }
                        }
                        catch (System.Net.WebException webex)
                        {
                            Trace.WriteLine(webex.Message);
                        }
                        catch (Exception exception)
                        {
                            System.Diagnostics.Trace.WriteLine(exception.Message);
                        }
                    }), null);
            });

            _bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((o, ew) =>
                {
                    Config.UpdateKey("key", Crypto.EncryptStringAES(this.txtKey.Text, "YOUR_AES_PASSPHRASE"));

                    this.Dispatcher.Invoke(new MethodInvoker(() =>
                    {
                        this.btnLoginOk.IsEnabled = true;
                        this.proLoginStatus.Visibility = System.Windows.Visibility.Hidden;                        
                        if (xdoc.DocumentElement.Attributes["code"].Value == "1")
                        {
                            if (!string.IsNullOrEmpty(xdoc.DocumentElement.Attributes["msg"].Value))
                            {
                                MessageBox.Show(xdoc.DocumentElement.Attributes["msg"].Value, "Δήλωση εφαρμογής", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }

                            this.txtKey.Text = "";

                            this.IsMasterLicense = CheckMasterLicense();
                            this.IsValidLicense = true;
                            this.LoginWindow.WindowState = Microsoft.Windows.Controls.WindowState.Closed;
                        }
                        else
                        {
                            MessageBox.Show(xdoc.DocumentElement.Attributes["msg"].Value, "Δήλωση εφαρμογής", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }


                    }), null); 
                });

            _bw.RunWorkerAsync();
        }

        private void LoginWindow_Cansel_Click(object sender, RoutedEventArgs e)
        {
            this.LoginWindow.WindowState = Microsoft.Windows.Controls.WindowState.Closed;
        }

        private void MnuFullLicenseActivate_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.IsMasterLicense;
        }

        private void MnuAppDeactivate_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;

            try
            {
                if (Config.Read("key").Length > 0) e.CanExecute = true;
            }
            catch (Exception)
            {
               
            }
            
        }
    }
}
