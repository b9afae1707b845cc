/*
 * The module's data folder and image loading from a file or from the assembly's resources.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Lorvalor.Client.DraraVex
{
    public static class Utils
    {
        public static string GetDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DraraVex");
        }

        public static BitmapImage GetImageFromFileOrResources(string url, string assemblyName)
        {
            try
            {
                var uri = File.Exists(url)
                    ? new Uri(Path.GetFullPath(url))
                    : new Uri($"pack://application:,,,/{assemblyName};component/{url.TrimStart('/')}");
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = uri;
                image.EndInit();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
