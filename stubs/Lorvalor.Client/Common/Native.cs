// Stand-in for the kiosk client framework's keyboard and resource helpers.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;

namespace Lorvalor.Client.Common
{
    public static class KeySender
    {
        public static void SendWaitFlushSafe(IntPtr window, string[] keys)
        {
            try
            {
                if (window != IntPtr.Zero)
                    SetForegroundWindow(window);
                foreach (var key in keys)
                {
                    SendKeys.SendWait(key);
                    SendKeys.Flush();
                }
            }
            catch (Exception)
            {
                // sending keys is best effort
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);
    }

    public static class NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, uint extraInfo);
    }

    public static class NativeMethodsEnums
    {
        [Flags]
        public enum KeyboardEventFlag : uint
        {
            KeyUp = 0x2,
            Scancode = 0x8
        }
    }

    public static class ResourceDictionaryExtensions
    {
        public static void AddOrReplace(this ResourceDictionary dictionary, object key, object value)
        {
            dictionary[key] = value;
        }
    }
}
