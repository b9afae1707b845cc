// Stand-in for the kiosk client framework's file path type.
using System;
using System.IO;

namespace Lorvalor.Client.Common.Types.Modern
{
    public class FilePath
    {
        private readonly string _path;

        public FilePath(string path)
        {
            _path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public static implicit operator FilePath(string path) => path == null ? null : new FilePath(path);

        public static implicit operator string(FilePath path) => path?._path;

        public static implicit operator Uri(FilePath path) => path == null ? null : new Uri(Path.GetFullPath(path._path));

        public override string ToString() => _path;
    }
}
