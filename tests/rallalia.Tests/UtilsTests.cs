using System;
using System.Collections;
using System.IO;
using rallalia.Utils;
using Xunit;

namespace rallalia.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void CryptoDecryptsWhatItEncrypted()
        {
            string encrypted = Crypto.EncryptStringAES("ABCD-1234", "YOUR_AES_PASSPHRASE");
            Assert.NotEqual("ABCD-1234", encrypted);
            Assert.Equal("ABCD-1234", Crypto.DecryptStringAES(encrypted, "YOUR_AES_PASSPHRASE"));
        }

        [Fact]
        public void CryptoThrowsForAnEmptyArgument()
        {
            Assert.Throws<ArgumentNullException>(() => Crypto.EncryptStringAES("", "YOUR_AES_PASSPHRASE"));
            Assert.Throws<ArgumentNullException>(() => Crypto.EncryptStringAES("ABCD-1234", ""));
            Assert.Throws<ArgumentNullException>(() => Crypto.DecryptStringAES("", "YOUR_AES_PASSPHRASE"));
            Assert.Throws<ArgumentNullException>(() => Crypto.DecryptStringAES("ABCD", null));
        }

        [Fact]
        public void GetMD5HashGivesTheHexDigest()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypto.GetMD5Hash("abc"));
        }

        [Fact]
        public void ConfigReadsAndFindsTheKeysOfItsConfigFile()
        {
            string folder = InTempFolder.NewFolder();
            InTempFolder config = InTempFolder.Create(folder);
            Assert.Equal("50", config.Read("barcode_scan_char_time"));
            Assert.Null(config.Read("missing"));
            Assert.True(config.KeyExists("barcode_scan_char_time"));
            Assert.False(config.KeyExists("missing"));
            Assert.Throws<ArgumentNullException>(() => config.UpdateKey("missing", "1"));
            config.UpdateKey("barcode_scan_char_time", "80");
            Assert.Contains("value=\"80\"", File.ReadAllText(Path.Combine(folder, "rallalia.exe.config")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExtractAssemblyVersionReadsTheVersionOfAFullName()
        {
            Assert.Equal("1.2.3.4", Config.ExtractAssemblyVersion("rallalia, Version=1.2.3.4, Culture=neutral, PublicKeyToken=null"));
            Assert.Equal("0.0.0.0", Config.ExtractAssemblyVersion("rallalia"));
        }

        [Fact]
        public void BarcodeScannedFireJoinsTheDigits()
        {
            var scanner = new BarcodeScanner();
            scanner.BarcodeScannedFire(new ArrayList { "5" });
            string barcode = null;
            scanner.BarcodeScanned += (sender, e) => barcode = e.barcode;
            scanner.BarcodeScannedFire(new ArrayList { "5", "2", "0", "1" });
            Assert.Equal("5201", barcode);
        }
    }
}
