// Stand-in for the kiosk client framework's content supplier (local content only).
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Lorvalor.Client.Modules.Interfaces.Media.Settings;

namespace Lorvalor.Client.Modules.Interfaces.Base
{
    public sealed class DataSupplier
    {
        public static DataSupplier Instance { get; } = new DataSupplier();

        public DataRequest RequestData(MediaContentItem item)
        {
            return new DataRequest(Task.Run(() => new MediumData(new Uri(ResolveFolder(item.UriPath)))));
        }

        private static string ResolveFolder(string uriPath)
        {
            string path;
            if (Path.IsPathRooted(uriPath))
                path = uriPath;
            else if (Uri.TryCreate(uriPath, UriKind.Absolute, out var uri))
                path = uri.IsFile ? uri.LocalPath : throw new NotSupportedException("Only local content is supplied: " + uriPath);
            else
                path = Path.Combine(Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location), uriPath);

            path = Path.GetFullPath(path);
            return File.Exists(path) ? Path.GetDirectoryName(path) : path;
        }
    }

    public class DataRequest
    {
        public DataRequest(Task<MediumData> mediumProcessing)
        {
            MediumProcessing = mediumProcessing;
        }

        public Task<MediumData> MediumProcessing { get; }
    }

    public class MediumData
    {
        public MediumData(Uri location)
        {
            Location = location;
        }

        public Uri Location { get; }
    }
}
