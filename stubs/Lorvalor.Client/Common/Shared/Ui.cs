// Stand-in for the kiosk client framework's dispatcher helper.
using System;
using System.Windows.Threading;

namespace Lorvalor.Client.Common.Shared.Ui
{
    public static class DispatcherExtensions
    {
        public static void CheckedInvoke(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
