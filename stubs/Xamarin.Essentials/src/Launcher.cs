// Stands in for Xamarin.Essentials' Launcher, OpenFileRequest and ReadOnlyFile: prints what the device would open.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// Only prints the path here; Xamarin.Essentials hands the file to another app.
        /// </summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine("[open file] " + request.File.FullPath);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine("[open] " + uri);
            return Task.CompletedTask;
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }
}
