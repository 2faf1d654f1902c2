/*
 * Contract for asynchronous file reading and writing, plus getting a file name from a path.
 */
using System.Threading.Tasks;

namespace MarkdownEditor.Services
{
    public interface IFileService
    {
        Task<string> ReadFileAsync(string path);
        Task WriteFileAsync(string path, string content);
        string GetFileName(string path);
    }
}
