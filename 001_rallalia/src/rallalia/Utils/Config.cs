/*
 * Reads and edits appSettings in the running program's configuration file. Read goes through
 * ConfigurationManager, while UpdateKey and KeyExists load the same file as raw XML. For that
 * reason UpdateKey calls RefreshSection after saving, so later Read calls see the new value.
 * ExtractAssemblyVersion parses the four-part version out of an assembly full name.
 */
using System;
using System.Windows;
using System.Configuration;
using System.Xml;
using System.Text.RegularExpressions;

namespace rallalia.Utils
{
    class Config
    {
        public static string Read(string strKey)
        {
            try
            {
                // A missing key gives null here, and any exception is swallowed and also yields
                // null.
                return ConfigurationManager.AppSettings[strKey];
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static void UpdateKey(string strKey, string newValue)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);  // filename = "rallalia.exe.Config

            // Only existing keys can be updated; KeyExists loads the file again, so it is parsed
            // twice per update.
            if (!KeyExists(strKey))
            {
                // key not exist :(

                throw new System.ArgumentNullException("Key",
                    "<" + strKey + "> does not exist in the configuration. Update failed.");
            }
            var xmlNode = xmlDoc.SelectSingleNode("configuration/appSettings");
            // Every add element with a matching key is changed, not only the first.
            foreach (XmlNode subNode in xmlNode.SelectNodes("add"))
            {
                if (subNode.Attributes["key"].Value == strKey)
                {
                    subNode.Attributes["value"].Value = newValue;
                }
            }
            xmlDoc.Save(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            ConfigurationManager.RefreshSection("appSettings");
        }

        public static bool KeyExists(string strKey)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

            var xmlNode = xmlDoc.SelectSingleNode("configuration/appSettings");
            foreach (XmlNode subNode in xmlNode.SelectNodes("add"))
            {
                if (subNode.Attributes["key"].Value == strKey)
                {
                    // key found

                    return true;
                }
            }
            return false;
        }

        public static string ExtractAssemblyVersion(string AssemblyFullName)
        {
            var RegExStr = @".+, Version=(?<version>\d+\.\d+\.\d+\.\d+), .+";
            var match = Regex.Match(AssemblyFullName, RegExStr);
            if (match.Success && match != null && match.Captures.Count == 1)
            {
                return match.Groups["version"].ToString();
            }
            else
                return ("0.0.0.0");

        }
    }


}
