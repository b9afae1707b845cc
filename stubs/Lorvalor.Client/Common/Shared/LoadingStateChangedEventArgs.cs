// Stand-in for the kiosk client framework's loading state event data.
namespace Lorvalor.Client.Common.Shared.EventArgs
{
    public class LoadingStateChangedEventArgs : System.EventArgs
    {
        public LoadingStateChangedEventArgs() : this(true)
        {
        }

        public LoadingStateChangedEventArgs(bool inProgress)
        {
            IsInProgress = inProgress;
            IsIndeterminate = inProgress;
            Progress = inProgress ? 0 : 1;
        }

        public bool IsInProgress { get; }
        public bool IsIndeterminate { get; }
        public double Progress { get; }
    }
}
