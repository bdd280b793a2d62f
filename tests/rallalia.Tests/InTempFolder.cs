using System;
using System.IO;
using rallalia.Utils;

namespace rallalia.Tests
{
    /// <summary>
    /// Runs rallalia's code in an AppDomain of its own whose base folder and config file lie in a
    /// temporary folder: Updater extracts into Update\ there and Config reads the config there.
    /// </summary>
    public class InTempFolder : MarshalByRefObject
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static InTempFolder Create(string folder)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string name in new[] { "rallalia.exe", "rallalia.Tests.dll", "DotNetZip.dll", "Campari.Software.Networking.dll" })
                File.Copy(Path.Combine(bin, name), Path.Combine(folder, name));
            string config = Path.Combine(folder, "rallalia.exe.config");
            File.WriteAllText(config, "<configuration><appSettings><!-- settings --><add key=\"barcode_scan_char_time\" value=\"50\" /></appSettings></configuration>");

            AppDomain domain = AppDomain.CreateDomain(folder, null,
                new AppDomainSetup { ApplicationBase = folder + Path.DirectorySeparatorChar, ConfigurationFile = config });
            return (InTempFolder)domain.CreateInstanceAndUnwrap(typeof(InTempFolder).Assembly.FullName, typeof(InTempFolder).FullName);
        }

        public bool UnZipUpdate(string path)
        {
            return new AppUpdater.Updater("http://127.0.0.1/Manifest.xml", "").UnZipUpdate(path);
        }

        public string Read(string key)
        {
            return Config.Read(key);
        }

        public bool KeyExists(string key)
        {
            return Config.KeyExists(key);
        }

        public void UpdateKey(string key, string value)
        {
            Config.UpdateKey(key, value);
        }
    }
}
