// Stand-in for the kiosk client framework's repeating timer.
using System;
using System.Timers;

namespace Lorvalor.Client.Common.Shared.GlobalTimer
{
    public sealed class GlobalTimer : IDisposable
    {
        private readonly Timer _timer;

        public GlobalTimer(int milliseconds)
        {
            _timer = new Timer(milliseconds) { AutoReset = true, Enabled = true };
        }

        public event ElapsedEventHandler Elapsed
        {
            add => _timer.Elapsed += value;
            remove => _timer.Elapsed -= value;
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
