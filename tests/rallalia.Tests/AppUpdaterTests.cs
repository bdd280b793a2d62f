using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Ionic.Zip;
using UpdateInfo = rallalia.AppUpdater.UpdateInfo;
using Xunit;

namespace rallalia.Tests
{
    public class AppUpdaterTests
    {
        static string SignedManifest(RSA key, string version)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(UpdateInfo)).Serialize(writer, new UpdateInfo { LatestAvailableVersion = version, DownloadLocation = "http://127.0.0.1/Update.zip" });
                doc.LoadXml(writer.ToString());
            }
            var signed = new SignedXml(doc) { SigningKey = key };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            return doc.OuterXml;
        }

        // Serves the manifest once on 127.0.0.1 and asks a new Updater whether it offers an update.
        static bool IsUpdateAvailable(string manifest, string publicKeyXml)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = Encoding.UTF8.GetBytes(manifest);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                return new AppUpdater.Updater(url + "Manifest.xml", publicKeyXml).IsUpdateAvailable();
            }
        }

        [Fact]
        public void ASignedManifestOfANewerVersionOffersAnUpdate()
        {
            using (var key = new RSACryptoServiceProvider(1024))
                Assert.True(IsUpdateAvailable(SignedManifest(key, "2.0.0.0"), key.ToXmlString(false)));
        }

        [Fact]
        public void NoUpdateForTheSameOrAnOlderVersionOrAManifestChangedAfterSigning()
        {
            using (var key = new RSACryptoServiceProvider(1024))
            {
                string publicKey = key.ToXmlString(false);
                Assert.False(IsUpdateAvailable(SignedManifest(key, "1.0.0.0"), publicKey));
                Assert.False(IsUpdateAvailable(SignedManifest(key, "0.9.9.9"), publicKey));
                Assert.False(IsUpdateAvailable(SignedManifest(key, "2.0.0.0").Replace("2.0.0.0", "3.0.0.0"), publicKey));
            }
        }

        [Fact]
        public void UnZipUpdateExtractsThePasswordedZipIntoTheUpdateFolder()
        {
            string folder = InTempFolder.NewFolder();
            string zip = Path.Combine(folder, "Update.zip");
            using (var file = new ZipFile())
            {
                file.Password = "ZIP_PASSWORD_PLACEHOLDER";
                file.AddEntry("rallalia.exe", "new");
                file.Save(zip);
            }
            Assert.True(InTempFolder.Create(folder).UnZipUpdate(zip));
            Assert.Equal("new", File.ReadAllText(Path.Combine(folder, "Update", "rallalia.exe")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UnZipUpdateOfAFileThatIsNoZipFails()
        {
            string folder = InTempFolder.NewFolder();
            string zip = Path.Combine(folder, "Update.zip");
            File.WriteAllText(zip, "no zip");
            Assert.False(InTempFolder.Create(folder).UnZipUpdate(zip));
            Directory.Delete(folder, true);
        }
    }
}
