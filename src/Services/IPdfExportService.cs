/*
 * Contract for asynchronously writing markdown to a titled PDF file.
 */
using System.Threading.Tasks;

namespace MarkdownEditor.Services
{
    public interface IPdfExportService
    {
        Task ExportToPdfAsync(string markdown, string outputPath, string title);
    }
}
