/*
 * Renders a paragraph as one wrapping TextBlock whose inline collection is filled by the shared
 * InlineRenderer, with a small vertical margin separating it from neighbouring blocks.
 */
using Avalonia.Controls;
using Markdig.Syntax;
using Avalonia.Media;

namespace MarkdownEditor.Views.Renderers
{
    /// <summary>
    /// Renders Markdown paragraphs to Avalonia controls
    /// </summary>
    public class ParagraphRenderer : IMarkdownBlockRenderer
    {
        private readonly InlineRenderer _inlineRenderer;

        public ParagraphRenderer(InlineRenderer inlineRenderer)
        {
            _inlineRenderer = inlineRenderer;
        }

        public bool CanRender(Block block)
        {
            return block is ParagraphBlock;
        }

        public Avalonia.Controls.Control? Render(Block block)
        {
            if (block is not ParagraphBlock paragraph)
                return null;

            var textBlock = new TextBlock
            {
                Margin = new Avalonia.Thickness(0, 5, 0, 5),
                TextWrapping = TextWrapping.Wrap
            };

            // A paragraph with no inline content still yields an empty TextBlock, since
            // BuildInlines returns at once on null.
            if (textBlock.Inlines != null)
            {
                _inlineRenderer.BuildInlines(paragraph.Inline, textBlock.Inlines);
            }

            return textBlock;
        }
    }
}
