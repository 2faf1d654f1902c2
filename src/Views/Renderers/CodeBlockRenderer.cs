/*
 * Renders a Markdown code block as a monospaced, wrapping text block inside a padded, rounded
 * border. Background and text colours switch on the dark-mode flag passed in. The font size is 14
 * times the font scale, e.g. 21 at scale 1.5.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Markdig.Syntax;

namespace MarkdownEditor.Views.Renderers;

public class CodeBlockRenderer : IMarkdownBlockRenderer
{
    private readonly bool _isDarkMode;
    private readonly double _fontScale;

    public CodeBlockRenderer(bool isDarkMode = true, double fontScale = 1.0)
    {
        _isDarkMode = isDarkMode;
        _fontScale = fontScale;
    }

    public bool CanRender(Block block) => block is CodeBlock;

    public Control? Render(Block block)
    {
        // Other block types yield null rather than throwing.
        if (block is not CodeBlock codeBlock)
            return null;

        // The block's stored lines are joined and shown as plain text, with no highlighting.
        var code = codeBlock.Lines.ToString();

        return new Border
        {
            Background = new SolidColorBrush(Color.Parse(_isDarkMode ? "#2D2D2D" : "#F0F0F0")),
            Padding = new Avalonia.Thickness(10),
            Margin = new Avalonia.Thickness(0, 5, 0, 5),
            CornerRadius = new Avalonia.CornerRadius(4),
            Child = new TextBlock
            {
                Text = code,
                FontFamily = new FontFamily("Consolas,Courier New,monospace"),
                FontSize = 14 * _fontScale,
                Foreground = new SolidColorBrush(Color.Parse(_isDarkMode ? "#E8E8E8" : "#333333")),
                TextWrapping = Avalonia.Media.TextWrapping.Wrap
            }
        };
    }
}
