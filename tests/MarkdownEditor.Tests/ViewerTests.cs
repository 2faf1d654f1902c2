/*
 * Renders markdown through MarkdownViewer without showing a window and inspects the controls it
 * builds. These are one child per top-level block in a StackPanel inside a ScrollViewer, with
 * inline styling carried by runs and UI containers.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Media;
using MarkdownEditor.Views;
using Xunit;

namespace MarkdownEditor.Tests;

public class ViewerTests
{
    private static StackPanel Render(string markdown)
    {
        var viewer = new MarkdownViewer { Markdown = markdown };
        // The casts pin the viewer's expected shape; any other layout makes the test throw here.
        return (StackPanel)((ScrollViewer)viewer.Content!).Content!;
    }

    [AvaloniaFact]
    public void Renders_each_kind_of_block()
    {
        var blocks = Render("# Title\n\nSome **bold**, *italic*, `code` and [a link](https://x.org).\n\n" +
                            "- one\n  - nested\n\n> quoted\n\n```\ncode\n```\n\n| a | b |\n|---|---|\n| 1 | 2 |\n\n---").Children;

        // Heading and paragraph become TextBlocks and the list a StackPanel, while the quote,
        // code, table and rule each become a Border, in source order.
        Assert.Equal(new[] { "TextBlock", "TextBlock", "StackPanel", "Border", "Border", "Border", "Border" },
            blocks.Select(b => b.GetType().Name));
        Assert.Equal(FontWeight.Bold, ((TextBlock)blocks[0]).FontWeight);
        var inlines = ((TextBlock)blocks[1]).Inlines!;
        Assert.Contains(inlines.OfType<Run>(), r => r.Text == "bold" && r.FontWeight == FontWeight.Bold);
        Assert.Contains(inlines.OfType<Run>(), r => r.Text == "italic" && r.FontStyle == FontStyle.Italic);
        Assert.Contains(inlines.OfType<InlineUIContainer>(), c => c.Child is TextBlock { Text: "a link" });
        // The outer item and its nested item each get one bullet.
        Assert.Equal(2, blocks[2].GetLogicalDescendants().OfType<TextBlock>().Count(t => t.Text == "• "));
        // A table with one header row and one body row of two cells gives four cells in its Grid.
        Assert.Equal(4, ((Grid)((Border)blocks[5]).Child!).Children.Count);
    }

    [AvaloniaFact]
    public void Web_images_load_into_an_image_and_others_show_their_alt_text()
    {
        // Only the creation of an Image control is checked for the web source, not a finished
        // download.
        var inlines = ((TextBlock)Render("![web](https://127.0.0.1:9/a.png) ![local](pic.png)").Children[0]).Inlines!;
        var children = inlines.OfType<InlineUIContainer>().Select(c => c.Child).ToList();

        Assert.IsType<Image>(children[0]);
        // A source that isn't a web address shows its alt text after a picture emoji, inside a
        // Border.
        Assert.Equal("🖼️ local", ((TextBlock)((Border)children[1]).Child!).Text);
    }
}
