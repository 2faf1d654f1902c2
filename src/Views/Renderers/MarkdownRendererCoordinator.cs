/*
 * Holds an ordered set of block renderers and dispatches each Markdig block to the first one whose
 * CanRender accepts it. The list, quote and table renderers receive this coordinator and call
 * RenderBlock for their child blocks, which is how nested structures recurse; the single
 * InlineRenderer built here goes only to the paragraph renderer.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using Markdig.Syntax;

namespace MarkdownEditor.Views.Renderers
{
    /// <summary>
    /// Coordinates the rendering of Markdown blocks using registered renderers
    /// </summary>
    public class MarkdownRendererCoordinator
    {
        private readonly List<IMarkdownBlockRenderer> _renderers;

        /// <summary>
        /// Renderers taking this get the coordinator before _renderers is assigned, so their
        /// constructors must only store it and not render.
        /// </summary>
        public MarkdownRendererCoordinator(bool isDarkMode = true, double fontScale = 1.0)
        {
            var inlineRenderer = new InlineRenderer(isDarkMode, fontScale);

            _renderers = new List<IMarkdownBlockRenderer>
            {
                new HeadingRenderer(fontScale),
                new CodeBlockRenderer(isDarkMode, fontScale),
                new ParagraphRenderer(inlineRenderer),
                new ThematicBreakRenderer(isDarkMode),
                new ListRenderer(this),
                new QuoteRenderer(this),
                new TableRenderer(this, isDarkMode, fontScale)
            };
        }

        public Control? RenderBlock(Block block)
        {
            foreach (var renderer in _renderers)
            {
                if (renderer.CanRender(block))
                {
                    return renderer.Render(block);
                }
            }
            return null;
        }

        /// <summary>
        /// Blocks with no matching renderer, or whose renderer returns null, are dropped from the
        /// result rather than leaving gaps.
        /// </summary>
        public IEnumerable<Control> RenderBlocks(IEnumerable<Block> blocks)
        {
            var controls = new List<Control>();
            foreach (var block in blocks)
            {
                var control = RenderBlock(block);
                if (control != null)
                {
                    controls.Add(control);
                }
            }
            return controls;
        }
    }
}
