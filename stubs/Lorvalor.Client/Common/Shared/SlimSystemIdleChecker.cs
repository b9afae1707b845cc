// Stand-in for the kiosk client framework's user idle detector (reads the last input time on Windows).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Lorvalor.Client.Common.Shared.SystemIdleChecker
{
    public sealed class SlimSystemIdleChecker : IDisposable
    {
        private readonly TimeSpan _idleTime;
        private readonly Timer _timer;
        private bool _raised;

        public SlimSystemIdleChecker(TimeSpan idleTime)
        {
            _idleTime = idleTime;
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                _timer = new Timer(_ => Check(), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        public event EventHandler GotIdle;

        private void Check()
        {
            var info = new LastInputInfo { Size = (uint)Marshal.SizeOf(typeof(LastInputInfo)) };
            if (!GetLastInputInfo(ref info))
                return;

            var idle = TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.Time));
            if (idle < _idleTime)
            {
                _raised = false;
            }
            else if (!_raised)
            {
                _raised = true;
                GotIdle?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LastInputInfo
        {
            public uint Size;
            public uint Time;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LastInputInfo info);
    }
}
