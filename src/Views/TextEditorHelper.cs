/*
 * Adds an attachable Document property for AvaloniaEdit text editors, so a TextDocument can be set
 * or bound from outside. The static constructor registers a change handler that copies each new
 * value into the editor's own Document.
 */
using Avalonia;
using AvaloniaEdit;
using AvaloniaEdit.Document;

namespace MarkdownEditor.Views;

public static class TextEditorHelper
{
    public static readonly AttachedProperty<TextDocument> DocumentProperty =
        AvaloniaProperty.RegisterAttached<TextEditor, TextDocument>(
            "Document", typeof(TextEditorHelper));

    static TextEditorHelper()
    {
        DocumentProperty.Changed.AddClassHandler<TextEditor>(OnDocumentChanged);
    }

    public static TextDocument GetDocument(TextEditor editor)
    {
        return editor.GetValue(DocumentProperty);
    }

    public static void SetDocument(TextEditor editor, TextDocument value)
    {
        editor.SetValue(DocumentProperty, value);
    }

    private static void OnDocumentChanged(TextEditor editor, AvaloniaPropertyChangedEventArgs e)
    {
        // Null values are ignored, so clearing the attached property leaves the editor's current
        // document in place.
        if (e.NewValue is TextDocument document)
        {
            editor.Document = document;
        }
    }
}
