/*
 * Renders a Markdown heading as bold, wrapping text built from the heading's inline content. Its
 * size comes from a per-level table multiplied by the font scale, so a level-2 heading at scale
 * 1.5 is 36.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Markdig.Syntax;

namespace MarkdownEditor.Views.Renderers;

public class HeadingRenderer : IMarkdownBlockRenderer
{
    private readonly double _fontScale;

    public HeadingRenderer(double fontScale = 1.0)
    {
        _fontScale = fontScale;
    }

    public bool CanRender(Block block) => block is HeadingBlock;

    public Control? Render(Block block)
    {
        if (block is not HeadingBlock heading)
            return null;

        var text = MarkdownTextHelper.ExtractText(heading.Inline);

        var fontSize = GetFontSizeForLevel(heading.Level) * _fontScale;

        return new TextBlock
        {
            Text = text,
            FontSize = fontSize,
            FontWeight = FontWeight.Bold,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Margin = new Avalonia.Thickness(0, 10, 0, 5)
        };
    }

    /// <summary>
    /// Levels 1 to 5 have fixed sizes, and every other level falls to 11.
    /// </summary>
    private static int GetFontSizeForLevel(int level) => level switch
    {
        1 => 32,
        2 => 24,
        3 => 19,
        4 => 16,
        5 => 13,
        _ => 11
    };
}
