using System;

namespace rallalia.AppUpdater
{
	/// <summary>
	/// The update manifest, read by XmlSerializer once its signature is verified.
	/// </summary>
	public class UpdateInfo
	{
		public string DownloadLocation { get; set; }
		public string LatestAvailableVersion { get; set; }
		public DateTime TimeStamp { get; set; }
		public bool UpdateIsAvailableAndValid { get; set; }
		public string HashType { get; set; }
		public byte[] Hash { get; set; }
		public string AssemblyFullName { get; set; }
	}
}
