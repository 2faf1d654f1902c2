/*
 * Contract for editing a document's markdown around a selection, by wrapping it or prefixing its
 * lines, returning the selection afterwards.
 */
using AvaloniaEdit.Document;
using MarkdownEditor.Models;

namespace MarkdownEditor.Services
{
    public interface IMarkdownFormattingService
    {
        TextSelection WrapSelection(TextDocument document, TextSelection selection, string before, string after);
        TextSelection AddLinePrefix(TextDocument document, TextSelection selection, string prefix);
    }
}
