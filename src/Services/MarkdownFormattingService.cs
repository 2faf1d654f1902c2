/*
 * Applies Markdown syntax to a TextDocument around a selection. WrapSelection puts markers on both
 * sides of the selected text, and AddLinePrefix puts a marker at the start of the selection's
 * line. Both edit the document in place and return a new TextSelection for the caller to adopt.
 */
using System;
using AvaloniaEdit.Document;
using MarkdownEditor.Models;

namespace MarkdownEditor.Services
{
    public class MarkdownFormattingService : IMarkdownFormattingService
    {
        public TextSelection WrapSelection(TextDocument document, TextSelection selection, string before, string after)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (selection == null)
                throw new ArgumentNullException(nameof(selection));

            // Normalize is given the document length before any offsets are read, so the text
            // lookup and edits below use the adjusted selection.
            selection.Normalize(document.TextLength);
            
            var selectedText = GetSelectedText(document, selection);
            // An empty selection gets the placeholder "text", which then becomes the returned
            // selection. For example, an empty selection at 5 with "**" yields "**text**" and
            // selects 7 to 11.
            var newText = before + (string.IsNullOrEmpty(selectedText) ? "text" : selectedText) + after;
            
            document.BeginUpdate();
            try
            {
                document.Remove(selection.Start, selection.Length);
                document.Insert(selection.Start, newText);
            }
            finally
            {
                // EndUpdate sits in finally so the document leaves update mode even if Remove or
                // Insert throws.
                document.EndUpdate();
            }
            
            var newSelectionStart = selection.Start + before.Length;
            var newSelectionEnd = newSelectionStart + (string.IsNullOrEmpty(selectedText) ? "text".Length : selectedText.Length);
            
            return new TextSelection(newSelectionStart, newSelectionEnd);
        }

        public TextSelection AddLinePrefix(TextDocument document, TextSelection selection, string prefix)
        {
            if (document == null)
                throw new ArgumentNullException(nameof(document));
            if (selection == null)
                throw new ArgumentNullException(nameof(selection));
            if (string.IsNullOrEmpty(prefix))
                throw new ArgumentException("Prefix cannot be null or empty.", nameof(prefix));

            selection.Normalize(document.TextLength);
            
            // Find the beginning of the current line
            var text = document.Text;
            // Searches back from the character before the selection start. With "ab\ncd" and start
            // 4, the newline at 2 gives lineStart 3, and finding no newline gives 0. Only this one
            // line is prefixed, whatever the selection spans.
            var lineStart = text.LastIndexOf('\n', Math.Max(0, selection.Start - 1)) + 1;
            
            // Insert prefix at line start
            document.BeginUpdate();
            try
            {
                document.Insert(lineStart, prefix);
            }
            finally
            {
                document.EndUpdate();
            }
            
            // Place the caret right after the inserted prefix
            var caret = lineStart + prefix.Length;
            return new TextSelection(caret, caret);
        }

        public string GetSelectedText(TextDocument document, TextSelection selection)
        {
            if (document == null || selection == null)
                return string.Empty;

            var length = selection.Length;
            // Returns text only when the whole range fits inside the document; an empty or
            // out-of-range selection yields an empty string.
            if (selection.Start >= 0 && length > 0 && selection.Start + length <= document.TextLength)
            {
                return document.GetText(selection.Start, length);
            }

            return string.Empty;
        }
    }
}
