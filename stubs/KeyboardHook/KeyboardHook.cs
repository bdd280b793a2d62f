// Stand-in for the KeyboardHook library, which no registry here serves: the global low-level keyboard
// hook of Windows (user32 SetWindowsHookEx with WH_KEYBOARD_LL), raising KeyIntercepted on each key down.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public class KeyboardHook : IDisposable
{
    public delegate void KeyboardHookEventHandler(KeyboardHookEventArgs e);

    public event KeyboardHookEventHandler KeyIntercepted;

    public class KeyboardHookEventArgs : EventArgs
    {
        public KeyboardHookEventArgs(int keyCode)
        {
            KeyCode = keyCode;
            KeyName = ((Keys)keyCode).ToString();
        }

        /// <summary>The name of the key in System.Windows.Forms.Keys, such as D5 or NumPad5.</summary>
        public string KeyName { get; private set; }

        /// <summary>The virtual-key code.</summary>
        public int KeyCode { get; private set; }
    }

    private delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

    private const int WH_KEYBOARD_LL = 13;
    private const int WM_KEYDOWN = 0x0100;
    private const int WM_SYSKEYDOWN = 0x0104;

    // Kept in a field so that the collector leaves the callback alive while Windows holds it.
    private LowLevelKeyboardProc proc;
    private IntPtr hookId;

    public KeyboardHook()
    {
        proc = HookCallback;
        using (ProcessModule module = Process.GetCurrentProcess().MainModule)
        {
            hookId = SetWindowsHookEx(WH_KEYBOARD_LL, proc, GetModuleHandle(module.ModuleName), 0);
        }
    }

    private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
    {
        int message = wParam.ToInt32();
        if (nCode >= 0 && (message == WM_KEYDOWN || message == WM_SYSKEYDOWN) && KeyIntercepted != null)
        {
            // lParam points to a KBDLLHOOKSTRUCT, whose first field is the virtual-key code.
            KeyIntercepted(new KeyboardHookEventArgs(Marshal.ReadInt32(lParam)));
        }
        return CallNextHookEx(hookId, nCode, wParam, lParam);
    }

    public void Dispose()
    {
        if (hookId != IntPtr.Zero)
        {
            UnhookWindowsHookEx(hookId);
            hookId = IntPtr.Zero;
        }
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr GetModuleHandle(string lpModuleName);
}
