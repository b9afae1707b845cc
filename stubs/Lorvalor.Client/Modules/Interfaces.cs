// Stand-in for the kiosk client framework's module contracts and logger.
using System;
using System.Reactive;
using System.Windows;
using Lorvalor.Client.Common.Interfaces;
using Lorvalor.Client.Configuration.Types.Log;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;
using Lorvalor.Client.Modules.Interfaces.Base.Types;
using Lorvalor.Client.Modules.Interfaces.Media.Interfaces;
using Lorvalor.Client.Modules.Interfaces.Media.Settings;

namespace Lorvalor.Client.Modules.Interfaces.Base.Types
{
    public enum ModuleState { None, Loaded, Playing, Paused }

    public enum InitResult { Success, LoadingContentError, InitializationError }

    public class StateChange
    {
        public StateChange(ModuleState oldState, ModuleState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ModuleState OldState { get; }
        public ModuleState NewState { get; }
    }

    public class PlayLength
    {
        public PlayLength(TimeSpan duration)
        {
            Duration = duration;
        }

        /// <summary>TimeSpan.Zero or an infinite span: the content plays until it is stopped.</summary>
        public TimeSpan Duration { get; }
    }
}

namespace Lorvalor.Client.Modules.Interfaces.Base.Interfaces
{
    public interface IContent
    {
        void Stop();
    }

    public interface ILogger : INiceLogger
    {
        void LogClientMsg(object source, LogCriteria.Type type, string message);
        void LogClientMsg(object source, LogCriteria.Type type, Exception exception);
        void LogClientMsg(object source, LogCriteria.Type type, Exception exception, string message);
        void LogModuleMsg(IClientMediaModule module, LogCriteria.Type type, string message);
        void LogModuleMsg(IClientMediaModule module, LogCriteria.Type type, Exception exception, string message);
    }

    public class ConsoleLogger : ILogger
    {
        public void LogClientMsg(object source, LogCriteria.Type type, string message) => Write(type.ToString(), source, message, null);
        public void LogClientMsg(object source, LogCriteria.Type type, Exception exception) => Write(type.ToString(), source, null, exception);
        public void LogClientMsg(object source, LogCriteria.Type type, Exception exception, string message) => Write(type.ToString(), source, message, exception);
        public void LogModuleMsg(IClientMediaModule module, LogCriteria.Type type, string message) => Write(type.ToString(), module, message, null);
        public void LogModuleMsg(IClientMediaModule module, LogCriteria.Type type, Exception exception, string message) => Write(type.ToString(), module, message, exception);
        public void Error(object source, Exception exception) => Write("Error", source, null, exception);
        public void Error(object source, Exception exception, string message) => Write("Error", source, message, exception);
        public void Error(object source, string message) => Write("Error", source, message, null);
        public void Warning(object source, Exception exception) => Write("Warning", source, null, exception);
        public void Warning(object source, Exception exception, string message) => Write("Warning", source, message, exception);
        public void Warning(object source, string message) => Write("Warning", source, message, null);
        public void Info(object source, Exception exception) => Write("Info", source, null, exception);
        public void Info(object source, Exception exception, string message) => Write("Info", source, message, exception);
        public void Info(object source, string message) => Write("Info", source, message, null);
        public void Debug(object source, Exception exception) => Write("Debug", source, null, exception);
        public void Debug(object source, Exception exception, string message) => Write("Debug", source, message, exception);
        public void Debug(object source, string message) => Write("Debug", source, message, null);

        private static void Write(string level, object source, string message, Exception exception)
        {
            var name = source is Type type ? type.Name : source?.GetType().Name;
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{level}] {name}: {message}{(exception == null ? "" : Environment.NewLine + exception)}");
        }
    }
}

namespace Lorvalor.Client.Modules.Interfaces.Media.Interfaces
{
    public interface IClientMediaModule : IContent
    {
        string ModuleType { get; }
        string ModuleVersion { get; }
        string ModuleId { get; }
        ModuleState State { get; }
        UIElement Display { get; }
        double Volume { get; set; }
        bool IsMuted { get; set; }
        bool IsPaused { get; set; }
        TimeSpan PlayingTime { get; }
        IObservable<StateChange> StateChangedObs { get; }
        IContent Content { get; }
        IObservable<Unit> PlayingEndedObs();
        InitResult Init(MediaModuleSettings settings);
        void Start(PlayLength length, bool nonstop = true);
        void Unload();
        InitResult ApplyNewSettings(MediaModuleSettings settings);
    }
}
