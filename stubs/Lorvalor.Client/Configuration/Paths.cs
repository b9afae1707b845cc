// Stand-in for the kiosk client framework's known folders and external applications.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Lorvalor.Client.Configuration.Enums.Paths;

namespace Lorvalor.Client.Configuration.Enums.Paths
{
    public enum KnownFolder { ApplicationPath, DownloadPath }

    public enum KnownApplication { OpenOffice_LibreOffice }

    public static class Confman
    {
        public static string GetApplicationPath(KnownApplication application)
        {
            var name = ExecutableName(application);
            return (Environment.GetEnvironmentVariable("PATH") ?? string.Empty)
                .Split(Path.PathSeparator)
                .Select(folder => folder.Trim().Trim('"'))
                .Where(folder => folder.Length > 0 && folder.IndexOfAny(Path.GetInvalidPathChars()) < 0)
                .Select(folder => Path.Combine(folder, name))
                .FirstOrDefault(File.Exists);
        }

        private static string ExecutableName(KnownApplication application)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? "soffice.exe" : "soffice";
        }

        public static class ExternalApplicationDirectory
        {
            public static string GetInitializationMessage(KnownApplication application)
            {
                return $"{application}: {ExecutableName(application)} was not found in any folder on the PATH.";
            }
        }
    }
}

namespace Lorvalor.Client.Configuration.Confman
{
    public static class PathDirectory
    {
        public static string GetFolderPath(KnownFolder folder, string relative)
        {
            var root = folder == KnownFolder.ApplicationPath
                ? Path.GetDirectoryName((Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location)
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name, "Downloads");
            var path = string.IsNullOrEmpty(relative)
                ? root
                : Path.Combine(root, relative.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(string.IsNullOrEmpty(relative) ? path : Path.GetDirectoryName(path));
            return path;
        }
    }
}
