using System.Runtime.InteropServices;

namespace rallalia.AppUpdater
{
	internal static class NativeMethods
	{
		[DllImport("kernel32.dll")]
		internal static extern bool AttachConsole(int dwProcessId);

		[DllImport("kernel32.dll")]
		internal static extern bool AllocConsole();
	}
}
