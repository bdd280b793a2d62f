using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

namespace rallalia.Tests
{
    public class UpdaterProgramTests
    {
        static string Config(string key, string otherKey, string otherValue)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings><!-- settings -->" +
                "<add key=\"key\" value=\"" + key + "\" /><add key=\"" + otherKey + "\" value=\"" + otherValue + "\" />" +
                "</appSettings></configuration>";
        }

        [Fact]
        public void UpdaterExeSwapsTheFilesInAndCarriesTheInstalledConfigOver()
        {
            string root = InTempFolder.NewFolder();
            string app = Path.Combine(root, "app");
            string update = Path.Combine(app, "Update");
            Directory.CreateDirectory(update);
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(bin, "Updater.exe"), Path.Combine(update, "Updater.exe"));

            File.WriteAllText(Path.Combine(app, "rallalia.exe"), "old");
            File.WriteAllText(Path.Combine(app, "rallalia.exe.config"), Config("OLD", "installed_only", "1"));
            File.WriteAllText(Path.Combine(app, "old.txt"), "old");
            // The new rallalia.exe is a script that leaves a mark when Updater.exe starts it.
            File.WriteAllText(Path.Combine(update, "rallalia.exe"), "#!/bin/sh\necho started > \"$(dirname \"$0\")/started.txt\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(update, "rallalia.exe") + "\"").WaitForExit();
            File.WriteAllText(Path.Combine(update, "rallalia.exe.config"), Config("", "new_key", "packaged"));
            File.WriteAllText(Path.Combine(update, "new.txt"), "new");
            // An installed file that can't be removed, so the new one can't be copied over it either.
            File.WriteAllText(Path.Combine(app, "locked.txt"), "old");
            File.WriteAllText(Path.Combine(update, "locked.txt"), "new");
            Process.Start("chattr", "+i \"" + Path.Combine(app, "locked.txt") + "\"").WaitForExit();

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(update, "Updater.exe") + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["LD_LIBRARY_PATH"] = bin;
            string output;
            using (Process p = Process.Start(start))
            {
                output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
            }
            Process.Start("chattr", "-i \"" + Path.Combine(app, "locked.txt") + "\"").WaitForExit();
            Assert.Contains("Exception: System.UnauthorizedAccessException: Access to the path '" + Path.Combine(app, "locked.txt"), output);
            Assert.Contains("Exception: System.IO.IOException", output);

            for (int i = 0; i < 100 && !File.Exists(Path.Combine(app, "started.txt")); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(Path.Combine(app, "started.txt")));
            Assert.False(File.Exists(Path.Combine(app, "old.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "new.txt")));

            var config = new XmlDocument();
            config.Load(Path.Combine(app, "rallalia.exe.config"));
            Assert.Equal("OLD", config.SelectSingleNode("//add[@key='key']/@value").Value);
            Assert.Null(config.SelectSingleNode("//add[@key='installed_only']"));
            Assert.Equal("packaged", config.SelectSingleNode("//add[@key='new_key']/@value").Value);
            Directory.Delete(root, true);
        }
    }
}
