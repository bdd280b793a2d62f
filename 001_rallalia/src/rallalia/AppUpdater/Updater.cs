/*
 * Runs a self-update cycle for the executing application. It fetches an XML manifest over HTTP,
 * checks its XML signature against a supplied RSA public key, and compares the manifest's version
 * with the running assembly's version. When the manifest is newer, it downloads a zip archive,
 * extracts it into an Update folder under the base directory, and checks the extracted
 * executable's hash, name and version against the manifest. It then launches Updater.exe from that
 * folder and calls App.mw.OnClode on the window's dispatcher. The network check and the old-file
 * cleanup run on BackgroundWorker threads. _info caches the manifest, wantUpdate caches the
 * version decision, and _status and _LastException record the outcome for callers.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.IO;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Windows;
using System.ComponentModel;
using Campari.Software.Networking;
using Ionic.Zip;
using System.Diagnostics;
using rallalia.Utils;

namespace rallalia.AppUpdater
{
	public class Updater : IDisposable
	{
		private bool cancelAction = false;

		private string _manifestUrl;
		private Assembly _assembly;
		private string _publicKeyXml;
		private UpdateStatus _status;

		/// <summary>
		/// Tri-state result of the version check: null means not yet checked, true means the
		/// manifest version is newer than the running assembly's, and false means it is not.
		/// </summary>
		public bool? wantUpdate = null;

		private Assembly _MyAssembly
		{
			get
			{
				if(_assembly == null) 
				{
					_assembly = Assembly.GetExecutingAssembly();
				}
				return _assembly;
			}
		}
		private string _CurrentExeName
		{
			get
			{
				return _MyAssembly.Location;
			}
		}

		private string _AppName { get { return _MyAssembly.GetName().Name; } }

		private UpdateInfo _info;

		private string DownloadLocation
		{
			get
			{
				if (_info == null)
					GetUpdateInfo();
				return _info.DownloadLocation;
			}
		}
		/// <summary>
		/// UpdaterLocation ends in a backslash, so these paths resolve to files inside the base
		/// directory's Update folder, for example &lt;base&gt;\Update\Updater.exe.
		/// </summary>
		public string UpdaterExe { get { return UpdaterLocation + "Updater.exe"; } }
		public string UpdaterLocation
		{
			get{return AppDomain.CurrentDomain.BaseDirectory + "Update\\";}
		}
		public string UpdatedExe { get { return UpdaterLocation + _AppName + ".exe"; } }
		public string PublicKeyXml
		{
			get { return _publicKeyXml; }
			set { _publicKeyXml = value; }
		}
		public Exception LastException { get { return _LastException; } }
		public string AppCurrentVersion { get { return _MyAssembly.GetName().Version.ToString(); } }
		public bool HaveCheckedForUpdate
		{
			get
			{
				return wantUpdate.HasValue;
			}
		}
		public UpdateStatus Status { get { return _status; } }
		public string AppLatestVersion
		{
			get
			{
				if (_info == null)
					GetUpdateInfo();
				return _info.LatestAvailableVersion;
			}
		}
		public DateTime AppLatestPublishTimestamp
		{
			get
			{
				if (_info == null)
					GetUpdateInfo();
				return _info.TimeStamp;
			}
		}
		public bool UpdateIsAvailableAndValid
		{
			get
			{
				if (_info == null)
					GetUpdateInfo();
				return _info.UpdateIsAvailableAndValid;
			}
		}
		private Exception _LastException;
		private string _manifestXml;
		private string _mutexId;
		private object _lock = new object();
		Process _process;

		#region (non-public) Constructors
		
		/// <summary>
		/// Construct an update helper.
		/// </summary>
		/// <param name="manifestUrl">The HTTP URL from which to fetch update information</param>
		/// <param name="pubKeyXml">XML string containing public key used for signing the update file</param>
		/// <remarks>
		/// There is nothing special about the location of the files. Wherever they're hosted, the 
		/// location must be accessible by the end user via HTTP.
		/// </remarks>
		private Updater() { }
		public Updater(string manifestUrl, string pubKeyXml)
		{
			_manifestUrl = manifestUrl;
			_publicKeyXml = pubKeyXml;

			// The mutex name is the hex MD5 of the executable file on disk, so only instances
			// started from byte-identical images share it. The loop retries every 60 ms until it
			// gets the mutex, which blocks construction while another holder keeps it.
			byte[] hash = ComputeHash(_CurrentExeName);
			_mutexId = ByteArrayToString(hash);
			using (Mutex mutex = new Mutex(false, _mutexId))
			{
				// This prevents multiple copies of the exact same image from running
				// at the exact same time. If a second one starts, we wait until the
				// first one finishes.
				while (!mutex.WaitOne(60, false))
					continue; // Wait for the initial instance to finish
			}
		}
		#endregion
		#region (public) Miscellaneous

		#region checkForUpdate using back ground thread
		/// <summary>
		/// Check for updates and handle the process.
		/// </summary>
		public void checkForUpdate()
		{
			// Cleanup is started on its own worker, and it is not awaited before the version check
			// begins.
			MaybeCleanUpOldUpdate();
			_status = new UpdateStatus() { Success = true, Message = "No cleanup necessary." };

			// We don't want to hang this window while doing the network stuff.
			// Create a background worker that uses IsUpdateAvailable() instead.
			BackgroundWorker worker = new BackgroundWorker();
			try
			{
				worker.DoWork += new DoWorkEventHandler(CheckLatest);
				worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CheckCompleted);
				worker.RunWorkerAsync();
			}
			finally
			{
				if (worker != null)
					worker.Dispose();
			}
		}

		/// <summary>
		/// Runs on the worker thread. Calling IsUpdateAvailable here fills _info and wantUpdate, so
		/// the completion handler can reuse the cached answer.
		/// </summary>
		void CheckLatest(object sender, DoWorkEventArgs e)
		{
			IsUpdateAvailable();
		}

		void CheckCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				return;
			}
			if (e.Error != null)
			{
				return;
			}
			// HaveCheckedForUpdate is true once the worker has set wantUpdate. The
			// IsUpdateAvailable call below then only returns the cached value and makes no second
			// network request.
			if (HaveCheckedForUpdate)
			{
				if (IsUpdateAvailable())
				{
					_status = new UpdateStatus() { Success = true, Message = "Update is available." };
					DownloadUpdateUnZipAndDie();
				}
			}
		}
		#endregion
		/// <summary>
		/// Compare the current version with the latest available version.
		/// If we have not checked yet, we check first, and record the 
		/// result of isAvailble in wantUpdate.
		/// On completion, wantUpdate will be true means update is available.
		/// </summary>
		/// <returns></returns>
		public bool IsUpdateAvailable()
		{
			// The lock lets the worker thread and UI callers share one computation of wantUpdate.
			// After the first call, later calls skip the manifest fetch.
			lock (_lock)
			{
				if (!wantUpdate.HasValue)
				{
					// Convert.ToInt32 throws on any non-numeric segment, so both version strings
					// must be plain dotted integers.
					var currentVersion = AppCurrentVersion.Split(".".ToCharArray()).ToList().ConvertAll(s => Convert.ToInt32(s));
					GetUpdateInfo();
					var available = AppLatestVersion.Split(".".ToCharArray()).ToList().ConvertAll(s => Convert.ToInt32(s));
					var yesUpdate = false;
					for (int i = 0; i < currentVersion.Count; i++)
					{
						//avoid overflow
						if (i < available.Count)
						{
							if (currentVersion[i] < available[i])
							{
								yesUpdate = true;
							}
							else if (currentVersion[i] > available[i])
							{
								break;
							}
						}
						if (yesUpdate) break;
					}
					wantUpdate = yesUpdate;
				}
			}
			return wantUpdate.Value;
		}
		private void DownloadUpdateUnZipAndDie()
		{
			_status = new UpdateStatus() { Success = false, IsUpdating = true, Message = "unknown" };
			try
			{
				// Try to determine if they're behind a proxy or something
				// without any HTML in the response.
				using ((WebRequest.Create(DownloadLocation) as HttpWebRequest).GetResponse())
				{
				}
				_downloader = new FileDownloader();
				_downloader.Overwrite = true;
				_downloader.DownloadCompleted += new EventHandler<FileDownloadCompletedEventArgs>(Update_DownloadCompleted);
				// The file is written to the base directory. RemoveFiles later deletes Update.zip
				// from that same directory.
				_downloader.DownloadAsync(new Uri(DownloadLocation), AppDomain.CurrentDomain.BaseDirectory);
			}
			catch (WebException wex)
			{
				_LastException = wex;
				_status = new UpdateStatus() { Success = false, IsUpdating = false, Message = wex.Message };
				return;
			}
		}
		/// <summary>
		/// Steps are ordered: extract, then verify the extracted executable, then wait on the mutex
		/// named after the current image. Updater.exe is started only if both extraction and
		/// verification succeed; otherwise the method returns silently with the failure recorded in
		/// _LastException.
		/// </summary>
		private void Update_DownloadCompleted(object sender, FileDownloadCompletedEventArgs e)
		{
			if (e.Canceled || e.Error != null)
			{
				_LastException = e.Error;
				_status = new UpdateStatus() { Success = false, IsUpdating = false, Message = e.Canceled ? "canceled" : e.Error.Message };
				return;
			}
			if (UnZipUpdate(e.Result))
			{
				if (VerifyAssembly(UpdatedExe))
				{
					WaitForExit(_CurrentExeName);
					using (BackgroundWorker worker = new BackgroundWorker())
					{
						worker.DoWork += new DoWorkEventHandler(WaitForNewProcess);
						worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WaitForNewProcessCompleted);
						worker.RunWorkerAsync(UpdatedExe);
					}
					Process.Start(UpdaterExe);
				}
			}
		}
		/// <summary>
		/// Any failure to read or extract the archive, including a wrong password, is swallowed and
		/// reported only as false. Existing files in the Update folder are overwritten.
		/// </summary>
		public bool UnZipUpdate(string path)
		{
			bool ret = false;
			try
			{
				using (ZipFile zip = ZipFile.Read(path))
				{
					zip.Password = "ZIP_PASSWORD_PLACEHOLDER";
					zip.ExtractAll(UpdaterLocation, ExtractExistingFileAction.OverwriteSilently);
				}
				ret = true;
			}
			catch (Exception)
			{
				ret = false;
			}
			return ret;
		}
		/// <summary>
		/// The mutex name is derived from the image's MD5, the same way the constructor derives it.
		/// The method polls every 250 ms until it can acquire that mutex.
		/// </summary>
		private void WaitForExit(string imageName)
		{
			byte[] hash = ComputeHash(imageName);
			string eventId = ByteArrayToString(hash);

			using (Mutex mutex = new Mutex(false, eventId))
			{
				// This prevents multiple copies of the exact same image from running
				// at the exact same time. If a second one starts, we wait until the
				// first one finishes.
				while (!mutex.WaitOne(250, false))
					continue; // Wait for the initial instance to finish
			}
		}
		private void WaitForNewProcess(object sender, DoWorkEventArgs e)
		{
			string imageName = (string)e.Argument;
			byte[] hash = ComputeHash(imageName);
			string eventId = ByteArrayToString(hash);
			cancelAction = false;
			using (Mutex mutex = new Mutex(false, eventId))
			{
			}
		}

		private void WaitForNewProcessCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Dispatcher.Invoke is needed because the completion event may not run on the window's
			// thread, and OnClode touches the UI.
			App.mw.Dispatcher.Invoke(new MethodInvoker(() =>
			{
				App.mw.OnClode(sender, new RoutedEventArgs());
			}), new object[0]);
		}
		#region (private) Cleanup utilities
		void MaybeCleanUpOldUpdate()
		{
			_status = new UpdateStatus() { Success = true, Message = "No cleanup necessary." };
			// Ensures the Update folder exists, because RemoveFiles calls Directory.GetFiles on it
			// and that call throws when the folder is missing.
			if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory+"\\Update"))
				Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "\\Update");
			BackgroundWorker worker = new BackgroundWorker();
			try
			{
				worker.DoWork += new DoWorkEventHandler(RemoveFiles);
				worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RemovesCompleted);
				worker.RunWorkerAsync();
			}
			finally
			{
				if (worker != null)
					worker.Dispose();
			}
		}

		void RemovesCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
		}

		void RemoveFiles(object sender, DoWorkEventArgs e)
		{
			Exception lastException = null;
			// Union removes duplicates. The list is the downloaded zip in the base directory plus
			// every file currently in the Update folder.
			var files = new[] { AppDomain.CurrentDomain.BaseDirectory + "Update.zip" }.Union(Directory.GetFiles(UpdaterLocation));
			foreach (var image in files)
			{
				var attempts = 0;
				// Each file gets up to 7 delete attempts. After a failed attempt the loop sleeps
				// 120*(n²+n) ms: 240 ms after the first, 720 ms after the second, and so on up to
				// 6720 ms after the seventh, about 20 seconds in total for one stuck file.
				do
				{
					try
					{
						attempts++;
						lastException = null;
						if (File.Exists(image))
							File.Delete(image);
					}
					catch (Exception ex)
					{
						lastException = ex;
						Thread.Sleep(120 * (attempts * attempts + attempts));
					}
				} while (lastException != null && attempts < 7);
			}
            // lastException is reset for each attempt and left over from the last file processed,
            // so the result reflects the final file in the list.
            e.Result = lastException == null;
		}
#endregion
		#region (private) Update.xml utilities

		/// <summary>
		/// Returns null, with _LastException set, only for a WebException. Other exceptions
		/// propagate to the caller.
		/// </summary>
		private string HttpGetString(string url)
		{
			_LastException = null;
			string body = null;
			WebRequest req = WebRequest.Create(url);
			MarkNoCache(req);
			try
			{
				using (WebResponse response = req.GetResponse())
				using (StreamReader sr = new StreamReader(response.GetResponseStream()))
					body = sr.ReadToEnd().Trim();
			}
			catch (WebException wex)
			{
				_LastException = wex;
			}
			return body;
		}
		private void MarkNoCache(WebRequest req)
		{
			// NoCacheNoStore makes every request go to the server, so a newly published manifest
			// is seen immediately.
			req.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
		}
		private void GetUpdateInfo()
		{
			_manifestXml = HttpGetString(_manifestUrl);
			if (_manifestXml == null)
			{
				//No Manifest Available
				_LastException = new ApplicationException("No Manifest.");
				_info = new UpdateInfo { LatestAvailableVersion = "0.0.0.0", TimeStamp = DateTime.Now, UpdateIsAvailableAndValid = false };
				return;
			}
            XmlDocument doc = new XmlDocument();
            // With a null resolver, external references in the manifest are not fetched while
            // parsing.
            doc.XmlResolver = null;
            // PreserveWhitespace keeps the document byte-for-byte as signed; signature checking
            // depends on the exact content.
            doc.PreserveWhitespace = true;
            doc.LoadXml(_manifestXml);
            using (RSACryptoServiceProvider key = new RSACryptoServiceProvider())
			{
				key.FromXmlString(_publicKeyXml);

				if (!VerifyXml(doc, key))
				{
					_LastException = new ApplicationException("There is an invalid XML signature on the Manifest.");
					_info = new UpdateInfo { LatestAvailableVersion = "0.0.0.0", TimeStamp = DateTime.Now, UpdateIsAvailableAndValid = false };
					return;
				}
			}

            // The manifest text is parsed a second time, this time into UpdateInfo. Only the
            // signed XML string verified above is used.
            XmlSerializer ser = new XmlSerializer(typeof(UpdateInfo));
            using (StringReader stringReader = new StringReader(_manifestXml))
            {
                XmlTextReader xmlReader = new XmlTextReader(stringReader);
                xmlReader.XmlResolver = null;
                _info = (UpdateInfo)ser.Deserialize(xmlReader);
                _info.UpdateIsAvailableAndValid = true;
                return;
            }
        }
        private bool VerifyXml(XmlDocument Doc, RSA Key)
        {
            if (Doc == null)
                return false;
            if (Key == null)
                return false;
            SignedXml signedXml = new SignedXml(Doc);
            // Exactly one Signature element is accepted. Zero or several are rejected before the
            // signature is checked.
            XmlNodeList nodeList = Doc.GetElementsByTagName("Signature");
            if (nodeList.Count <= 0)
            {
                return false;
            }
            if (nodeList.Count >= 2)
            {
                return false;
            }
            signedXml.LoadXml((nodeList[0] as XmlElement));
            return signedXml.CheckSignature(Key);
        }
        /// <summary>
        /// Formats each byte as two uppercase hex digits, for example {0x0A, 0xFF} gives "0AFF".
        /// Mutex names and hash comparisons rely on this format.
        /// </summary>
        private static string ByteArrayToString(byte[] buffer)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in buffer)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }
        private bool VerifyHash(string imageName)
        {
            // The manifest's HashType must equal the full type name of the algorithm from
            // GetHashAlgorithm, that is "System.Security.Cryptography.MD5CryptoServiceProvider".
            if (_info.HashType != GetHashAlgorithm().GetType().ToString())
            {
                return false;
            }
            if (!File.Exists(imageName))
            {
                return false;
            }
            byte[] hash = ComputeHash(imageName);
            return ByteArrayToString(hash) == ByteArrayToString(_info.Hash);
        }
        /// <summary>
        /// Checks are ordered from cheapest to most costly: the file hash first, then loading the
        /// bytes as an assembly to compare its full name and its extracted version with the
        /// manifest. Any failure is stored in _LastException and gives false.
        /// </summary>
        private bool VerifyAssembly(string imageName)
        {
            bool verified = false;
            try
            {
                if (!VerifyHash(imageName))
                {
                    throw new ApplicationException("Assembly hash mismatch.");
                }
                byte[] buffer = File.ReadAllBytes(imageName);
                Assembly assem = Assembly.Load(buffer);
                if (_info.AssemblyFullName != assem.GetName().FullName)
                {
                    throw new ApplicationException("Assembly name does not match.");
                }
                if (_info.LatestAvailableVersion != Utils.Config.ExtractAssemblyVersion(assem.GetName().FullName))
                {
                    throw new ApplicationException("Assembly version mismatch.");
                }
                verified = true;
            }
            catch (Exception ex)
            {
                _LastException = ex;
            }
            return verified;
        }
        private static HashAlgorithm GetHashAlgorithm()
        {
            return new MD5CryptoServiceProvider();
        }
        /// <summary>
        /// Opens the file read-only and hashes its whole content. A missing file throws
        /// FileNotFoundException to the caller.
        /// </summary>
        public static byte[] ComputeHash(string Image)
        {
            byte[] hash = null;
            HashAlgorithm alg = GetHashAlgorithm();
            using (Stream stm = new FileStream(Image, FileMode.Open, FileAccess.Read))
                hash = alg.ComputeHash(stm);
            return hash;
        }
        #endregion
        
        #region Logging
        /// <summary>
        /// Calls to this method and to Trace are compiled only when the "Trace" symbol is defined.
        /// Trace reads _process, so SetupDebugConsole must run first.
        /// </summary>
        [System.Diagnostics.Conditional("Trace")]
        void SetupDebugConsole()
        {
            if (!NativeMethods.AttachConsole(-1))
                NativeMethods.AllocConsole();
            _process = Process.GetCurrentProcess();
            Console.WriteLine();
        }
        [System.Diagnostics.Conditional("Trace")]
        void Trace(string format, params object[] args)
        {
            Console.Write("{0:D5} ", _process.Id);
            Console.WriteLine(format, args);
        }
        #endregion
        #endregion // public methods
        #region IDisposable
        public void Dispose()
        {
			Dispose(true);
			GC.SuppressFinalize(this);
        }
		#endregion

		FileDownloader _downloader;

		/// <summary>
		/// Disposes the downloader only if a download was started. The disposing flag is not
		/// consulted.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_downloader != null)
				_downloader.Dispose();
		}
	}
}
