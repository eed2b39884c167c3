/*
 * Stores text files in named folders under LocalApplicationData/mPass, the same root Helper writes
 * thumbnails to, and is registered for DependencyService. All the work runs synchronously and is
 * wrapped in already completed tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using mPass.Interfaces;
using mPass.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileOperation))]
namespace mPass.Services
{
    /// <summary>
    /// The device's file storage: each folder name is a folder under the app's data folder.
    /// </summary>
    public class FileOperation : IFileOperation
    {
        /// <summary>
        /// With an empty filename, Path.Combine yields the folder itself; for example,
        /// FilePath("Notes") ends in mPass/Notes.
        /// </summary>
        static string FilePath(string foldername, string filename = "") =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mPass", foldername, filename);

        public Task<bool> SaveText(string foldername, string filename, string text)
        {
            // The folder is created first because WriteAllText needs it to exist; an existing file
            // is overwritten.
            Directory.CreateDirectory(FilePath(foldername));
            File.WriteAllText(FilePath(foldername, filename), text);
            return Task.FromResult(true);
        }

        public Task<List<string>> LoadAllFiles(string foldername)
        {
            var folder = FilePath(foldername);
            // Returns the contents of every file, in the order Directory.GetFiles gives them, or
            // an empty list when the folder is missing.
            return Task.FromResult(Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllText).ToList() : new List<string>());
        }

        public Task<string> LoadFile(string foldername, string filename)
        {
            var file = FilePath(foldername, filename);
            return Task.FromResult(File.Exists(file) ? File.ReadAllText(file) : null);
        }

        public Task<bool> DeleteFile(string foldername, string filename)
        {
            var file = FilePath(foldername, filename);
            // The result tells whether there was a file to delete.
            var found = File.Exists(file);
            if (found)
                File.Delete(file);
            return Task.FromResult(found);
        }

        public Task<bool> DeleteAllFiles(string foldername)
        {
            var folder = FilePath(foldername);
            // Removes the folder and everything under it; returns true even when there was nothing
            // to remove.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            return Task.FromResult(true);
        }
    }
}
