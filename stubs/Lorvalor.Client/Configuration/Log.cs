// Stand-in for the kiosk client framework's log levels.
namespace Lorvalor.Client.Configuration.Types.Log
{
    public static class LogCriteria
    {
        public enum Type { DEBUG, ERROR, INFO, WARNING, Debug, Error, Warn, Info, Trace, DevelopError }
    }
}
