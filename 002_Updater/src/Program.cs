using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using System.Runtime.InteropServices;

namespace Updater
{
	class Program
	{
		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

		public static void Main(string[] args)
		{
			// BaseDirectory ends in a separator, so GetParent gives the updater folder itself and
			// Parent the application folder above it.
			string rallaLiaPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;

			try
			{
				ShowWindow(Process.GetCurrentProcess().MainWindowHandle, 0);

				XmlDocument configDocSaved_F = null;

				if (File.Exists(rallaLiaPath + @"\rallalia.exe.config"))
				{
					XmlDocument configDoc_F = new XmlDocument();
					configDoc_F.Load(rallaLiaPath + @"\rallalia.exe.config");

					configDocSaved_F = new XmlDocument();
					configDocSaved_F.Load(AppDomain.CurrentDomain.BaseDirectory + @"rallalia.exe.config");

					XmlNodeList childNodes_F = configDoc_F.SelectNodes("/configuration/appSettings/add");
					XmlNodeList childNodesSaved_F = configDocSaved_F.SelectNodes("/configuration/appSettings/add");

					// Carries each installed value onto the new file's matching key. Keys only in
					// the installed file are dropped, and new keys keep their packaged values.
					foreach (XmlNode node in childNodes_F)
					{
						foreach (XmlNode copyNode in childNodesSaved_F)
						{
							if (copyNode.Attributes["key"].Value == node.Attributes["key"].Value)
							{
								copyNode.Attributes["value"].Value = node.Attributes["value"].Value;
							}
						}
					}
				}

				Console.WriteLine("Removes Start!");
				string[] rallaLiaFilesPath = Directory.GetFiles(rallaLiaPath);
				for (int i = 0; i < rallaLiaFilesPath.Length; i++)
				{
					RemoveFile(rallaLiaFilesPath[i]);
				}
				Console.WriteLine("Removes End!");

				Console.WriteLine("Copies Start!");
				string[] updaterFilesPath = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory);
				for (int i = 0; i < updaterFilesPath.Length; i++)
				{
					string sourcePath = updaterFilesPath[i];
					string fileName = Path.GetFileName(sourcePath);
					copyFile(sourcePath, rallaLiaPath + @"\" + fileName, false);
				}

				Console.WriteLine("Copies End!");

				if (configDocSaved_F != null)
				{
					// Must run after the copy, which puts the packaged config in place. Saving
					// here overwrites it with the merged values.
					configDocSaved_F.Save(rallaLiaPath + @"\rallalia.exe.config");
					Console.WriteLine("Confing Saved!");
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception: " + e);
			}

			// Runs even when the update threw partway.
			Process.Start(rallaLiaPath + @"\rallalia.exe");
		}

		public static void copyFile(string spath, string dpath, bool overwrite)
		{
			Exception e = null;
			int count = 0;
			do
			{
				try
				{
					count++;
					e = null;
					if (File.Exists(spath))
					{
						File.Copy(spath, dpath, overwrite);
						Console.WriteLine(string.Format("Copy Update File {0}", dpath));
					}
				}
				catch (Exception ie)
				{
					e = ie;
					// Waits 120*(n*n+n) ms after failed attempt n: 240, 720, 1440, 2400, 3600,
					// 5040, 6720 ms. After the seventh failure the file is skipped and the
					// failure printed.
					Thread.Sleep(120 * (count * count + count));
				}

			} while (e != null && count < 7);
			if (e != null)
				Console.WriteLine("Exception: " + e);
		}

		public static void RemoveFile(string path)
		{
			Exception e = null;
			int count = 0;
			do
			{
				try
				{
					count++;
					e = null;
					if (File.Exists(path))
					{
						File.Delete(path);
						Console.WriteLine(string.Format("Removing Old Update File {0}", path));
					}
				}
				catch (Exception ie)
				{
					e = ie;
					Thread.Sleep(120 * (count * count + count));
				}

			} while (e != null && count < 7);
			if (e != null)
				Console.WriteLine("Exception: " + e);
		}
	}
}
