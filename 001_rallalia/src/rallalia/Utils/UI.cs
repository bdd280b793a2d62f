/*
 * Manages the current user's Run registry entry for autostart and opens site links for the app.
 * FLink requires a valid license, then appends a signed key and the product id to the link. It
 * then either starts the link with Process.Start or shows it in a SectionViewWindow.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Diagnostics;
using rallalia.Windows;

using System.Text.RegularExpressions;

namespace rallalia.Utils
{
    class UI
    {
        // Functions


        // Set Autostart Registry
        public static void SetAutoStartRegistry(string appName, string appPath)
        {
            using (RegistryKey rkApp = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                rkApp.SetValue(appName, appPath);
        }

        // Check if autostart is sets
        public static bool IsSetAutoStartRegistry(string appName)
        {
            bool returnBool = false;
            try
            {
                object res;
                // Any failure here, including a missing Run key, makes the method report false.
                using (RegistryKey rkApp = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                    res = rkApp.GetValue(appName, "");
                // GetValue returns the "" default when the value is absent, so an absent or empty
                // entry counts as not set.
                if (!string.IsNullOrEmpty(res.ToString()))
                {
                    returnBool = true;
                }
            }
            catch (Exception)
            {
                returnBool = false;
            }
            return returnBool;
        }

        // Removed Autostart Registry if registry exists
        public static void RemoveAutoStartRegistry(string appName)
        {
            using (RegistryKey rkApp = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true))
                rkApp.DeleteValue(appName, false);
        }


        public static void FLink(string link, bool addAbsolute = true) // fyApp Link to website
        {
            // Without a valid license the login window is opened instead, and no link is followed.
            if (!(App.mw as MainWindow).IsValidLicense) //Dont let user open any window if he not validated
            {
                
                (App.mw as MainWindow).LoginWindow.WindowState=Microsoft.Windows.Controls.WindowState.Open;
                return;
            }

            string title_id =null;
            try
            {
                // Groups[1].Value is empty when the link has no title_id, so title_id stays null
                // only if Match throws.
                title_id = Regex.Match(link, @"title_id=(\d+)").Groups[1].Value;
            }
            catch (Exception)
            {
                title_id = null;
            }
           

            string uSignedKey;
            // Example: "page?a=1" gets "&" and "page" gets "?", so the parameters join any
            // existing query.
            string symb = link.Contains("?") ? "&" : "?";

            // The key is an MD5 of the decrypted stored key (dashes removed, lower-cased), a fixed
            // phrase and App.pId. It is prefixed with title_id when one was found.
            if (!string.IsNullOrEmpty(title_id))
            {
                uSignedKey = Crypto.GetMD5Hash(title_id + Crypto.DecryptStringAES((Config.Read("key")),
                    "YOUR_AES_PASSPHRASE").Replace("-", "").ToLower() + "YOUR_AES_PASSPHRASE" + App.pId);
            }
            else
            {
                uSignedKey = Crypto.GetMD5Hash(Crypto.DecryptStringAES((Config.Read("key")),
                   "YOUR_AES_PASSPHRASE").Replace("-", "").ToLower() + "YOUR_AES_PASSPHRASE" + App.pId);
            }      
            
                     
            string param = String.Format("action=view&type=app&key={0}&product_id={1}",uSignedKey, App.pId);

            string site = Config.Read("site");
            // With addAbsolute the site address is prefixed. Master licenses and links without
            // title_id open externally, and all others open in a SectionViewWindow.
            string url= link + symb + param;             

            //Open new window if link shows subcription      
            if ((App.mw as MainWindow).IsMasterLicense || string.IsNullOrEmpty(title_id))
                Process.Start(addAbsolute ? site + url:url);   
            else
                new SectionViewWindow(App.mw,  addAbsolute ? site + url:url).Show();           
              

        }

    }
}
