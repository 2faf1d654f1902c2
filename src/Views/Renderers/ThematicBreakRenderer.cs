/*
 * Renders a thematic break as an empty Border whose top edge, coloured for the current theme,
 * draws a horizontal rule.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Markdig.Syntax;
using Avalonia.Media;

namespace MarkdownEditor.Views.Renderers
{
    /// <summary>
    /// Renders Markdown thematic breaks (horizontal rules) to Avalonia controls
    /// </summary>
    public class ThematicBreakRenderer : IMarkdownBlockRenderer
    {
        private readonly bool _isDarkMode;

        public ThematicBreakRenderer(bool isDarkMode = true)
        {
            _isDarkMode = isDarkMode;
        }

        public bool CanRender(Block block)
        {
            return block is ThematicBreakBlock;
        }

        public Avalonia.Controls.Control? Render(Block block)
        {
            if (block is not ThematicBreakBlock)
                return null;

            // Height 1 with only a top border thickness makes that line the whole visible content,
            // and the 10-unit margins above and below separate it from the surrounding blocks.
            return new Border
            {
                BorderBrush = new SolidColorBrush(Color.Parse(_isDarkMode ? "#555555" : "#CCCCCC")),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Margin = new Thickness(0, 10, 0, 10),
                Height = 1
            };
        }
    }
}
