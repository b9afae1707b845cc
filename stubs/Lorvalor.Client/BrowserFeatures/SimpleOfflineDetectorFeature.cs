// Stand-in for the kiosk client framework's offline detector: shows an offline page and reloads once the host answers.
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Lorvalor.Client.BrowserFeatures.Interfaces;
using Lorvalor.Client.Cef;
using Lorvalor.Client.Common.Interfaces;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;

namespace Lorvalor.Client.BrowserFeatures.Features.ConnectivityChecker
{
    public sealed class SimpleOfflineDetectorFeature : ILoadErrorFeature, IStartStop, IDisposable
    {
        private const string OFFLINE_PAGE = "<html><head><meta charset=\"utf-8\"></head><body style=\"font-family:sans-serif;text-align:center\">"
                                            + "<h1>Offline</h1><p>The page loads again as soon as the connection is back.</p></body></html>";
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);
        private static readonly CefErrorCode[] ConnectionErrors =
        {
            CefErrorCode.NameNotResolved, CefErrorCode.InternetDisconnected, CefErrorCode.ConnectionRefused,
            CefErrorCode.ConnectionFailed, CefErrorCode.ConnectionTimedOut, CefErrorCode.AddressUnreachable,
            CefErrorCode.TimedOut
        };

        private readonly Action<Uri> _load;
        private readonly ILogger _logger;
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private readonly Timer _timer;
        private readonly object _lock = new object();
        private Uri _failedUri;
        private bool _started;
        private bool _disposed;

        public SimpleOfflineDetectorFeature(Action<Uri> load, ILogger logger)
        {
            _load = load;
            _logger = logger;
            _timer = new Timer(_ => Poll());
        }

        public bool LoadError(LoadErrorEventArgs e, Action<string, Uri> show, CefErrorHandler.ErrorPageKind kind)
        {
            if (e?.Frame == null || !e.Frame.IsMain || !ConnectionErrors.Contains(e.ErrorCode)
                || !Uri.TryCreate(e.FailedUrl, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host))
                return false;

            _logger?.Info(this, $"Offline ({e.ErrorCode}) at {uri}, waiting for {uri.Host}:{uri.Port}.");
            show(OFFLINE_PAGE, uri);
            lock (_lock)
            {
                _failedUri = uri;
                Schedule();
            }
            return true;
        }

        public bool Start()
        {
            lock (_lock)
            {
                _started = true;
                Schedule();
            }
            return true;
        }

        public void Stop()
        {
            lock (_lock)
            {
                _started = false;
                Schedule();
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _timer.Dispose();
            }
        }

        private void Schedule()
        {
            if (_disposed)
                return;
            _timer.Change(_started && _failedUri != null ? PollInterval : Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        private void Poll()
        {
            Uri uri;
            lock (_lock)
                uri = _failedUri;
            if (uri == null)
                return;

            if (!HostAnswers(uri))
            {
                lock (_lock)
                    Schedule();
                return;
            }

            lock (_lock)
            {
                if (_failedUri != uri || !_started)
                    return;
                _failedUri = null;
            }
            _logger?.Info(this, $"Online again, loading {uri}.");
            if (_context != null)
                _context.Post(_ => _load(uri), null);
            else
                _load(uri);
        }

        private static bool HostAnswers(Uri uri)
        {
            try
            {
                using (var client = new TcpClient())
                    return client.ConnectAsync(uri.Host, uri.Port).Wait(ConnectTimeout) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
