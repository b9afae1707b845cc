// Stand-in for the kiosk client framework's file downloader.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Lorvalor.Client.Configuration.Types.Log;
using Lorvalor.Client.Modules.Interfaces.Base.Interfaces;

namespace Lorvalor.Client.Common.Shared.Networking
{
    public class FileDownloader
    {
        private readonly CookieContainer _cookies;
        private readonly ILogger _logger;

        public FileDownloader(CookieContainer cookies, ILogger logger)
        {
            _cookies = cookies;
            _logger = logger;
        }

        public FileDownload Download(Uri source, Uri target, object progress, object state, int timeoutMs)
        {
            return new FileDownload(Task.Run(() =>
            {
                var path = target.LocalPath;
                var partPath = path + ".part";
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var request = WebRequest.Create(source);
                    request.Timeout = timeoutMs;
                    if (request is HttpWebRequest http)
                    {
                        http.CookieContainer = _cookies;
                        http.ReadWriteTimeout = timeoutMs;
                    }

                    using (var response = request.GetResponse())
                    using (var input = response.GetResponseStream())
                    using (var output = File.Create(partPath))
                        input.CopyTo(output);

                    if (File.Exists(path))
                        File.Delete(path);
                    File.Move(partPath, path);
                }
                catch (Exception e)
                {
                    _logger?.LogClientMsg(this, LogCriteria.Type.Error, e, $"Download of {source} failed.");
                    if (File.Exists(partPath))
                        File.Delete(partPath);
                    throw;
                }
            }));
        }
    }

    public class FileDownload
    {
        public FileDownload(Task task)
        {
            Task = task;
        }

        public Task Task { get; }
    }
}
