/*
 * Renders a block quote by rendering each child block through the coordinator into a stack, then
 * wrapping it in a border that draws only a 3-unit accent line on the left, with padding between
 * that line and the text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Markdig.Syntax;
using Avalonia.Media;

namespace MarkdownEditor.Views.Renderers
{
    /// <summary>
    /// Renders Markdown block quotes to Avalonia controls
    /// </summary>
    public class QuoteRenderer : IMarkdownBlockRenderer
    {
        private readonly MarkdownRendererCoordinator _coordinator;

        public QuoteRenderer(MarkdownRendererCoordinator coordinator)
        {
            _coordinator = coordinator;
        }

        public bool CanRender(Block block)
        {
            return block is QuoteBlock;
        }

        public Avalonia.Controls.Control? Render(Block block)
        {
            if (block is not QuoteBlock quoteBlock)
                return null;

            var container = new StackPanel();

            // Children may be any block type, so a nested quote produces a border inside a border
            // and indents further; children with no renderer are left out.
            foreach (var child in quoteBlock)
            {
                var control = _coordinator.RenderBlock(child);
                if (control != null)
                {
                    container.Children.Add(control);
                }
            }

            var border = new Border
            {
                BorderBrush = new SolidColorBrush(Color.Parse("#4A90E2")),
                BorderThickness = new Thickness(3, 0, 0, 0),
                Padding = new Thickness(10, 0, 0, 0),
                Margin = new Thickness(0, 5, 0, 5),
                Child = container
            };

            return border;
        }
    }
}
