/*
 * Declares asynchronous text-file operations addressed by folder and file name. Saving and
 * deleting report success as a bool. Loading returns file contents or a list of names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace mPass.Interfaces
{
    public interface IFileOperation
    {
        Task<bool> SaveText(string foldername, string filename, string text);
        Task<List<string>> LoadAllFiles(string foldername);
        Task<string> LoadFile(string foldername, string filename);
        Task<bool> DeleteFile(string foldername, string filename);
        Task<bool> DeleteAllFiles(string foldername);
    }
}
