// Stand-in for the kiosk client framework's common logger and start/stop contracts.
using System;

namespace Lorvalor.Client.Common.Interfaces
{
    public interface INiceLogger
    {
        void Error(object source, Exception exception);
        void Error(object source, Exception exception, string message);
        void Error(object source, string message);
        void Warning(object source, Exception exception);
        void Warning(object source, Exception exception, string message);
        void Warning(object source, string message);
        void Info(object source, Exception exception);
        void Info(object source, Exception exception, string message);
        void Info(object source, string message);
        void Debug(object source, Exception exception);
        void Debug(object source, Exception exception, string message);
        void Debug(object source, string message);
    }

    public interface IStartStop
    {
        bool Start();
        void Stop();
    }
}
