/*
 * Flattens an inline tree to plain text by concatenating LiteralInline content depth first through
 * every nested container.
 */
using Markdig.Syntax.Inlines;

namespace MarkdownEditor.Views.Renderers
{
    /// <summary>
    /// Helper class for extracting text from Markdig elements
    /// </summary>
    public static class MarkdownTextHelper
    {
        /// <summary>
        /// Only literals contribute: code spans and line breaks add nothing, so a`b`c yields "ac",
        /// and a null input yields an empty string.
        /// </summary>
        public static string ExtractText(ContainerInline? inline)
        {
            if (inline == null) return string.Empty;

            var result = "";
            foreach (var item in inline)
            {
                switch (item)
                {
                    case LiteralInline literal:
                        result += literal.Content.ToString();
                        break;
                    case ContainerInline container:
                        result += ExtractText(container);
                        break;
                }
            }
            return result;
        }
    }
}
