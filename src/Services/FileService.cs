/*
 * Wraps System.IO file access behind IFileService for the editor's load and save paths. Read and
 * write reject blank paths with ArgumentException, while FileExists and GetFileName return false
 * or an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace MarkdownEditor.Services
{
    public class FileService : IFileService
    {
        public async Task<string> ReadFileAsync(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("File path cannot be null or empty.", nameof(path));
            }

            return await File.ReadAllTextAsync(path);
        }

        public async Task WriteFileAsync(string path, string content)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("File path cannot be null or empty.", nameof(path));
            }

            // A null content is written as an empty file rather than passed through.
            await File.WriteAllTextAsync(path, content ?? string.Empty);
        }

        public bool FileExists(string path)
        {
            return !string.IsNullOrWhiteSpace(path) && File.Exists(path);
        }

        public string GetFileName(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return string.Empty;
            }

            return Path.GetFileName(path);
        }
    }
}
