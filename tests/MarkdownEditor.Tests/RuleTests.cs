/*
 * Checks MarkdownFormattingService's selection rules directly on AvaloniaEdit documents, with no
 * window.
 */
using AvaloniaEdit.Document;
using MarkdownEditor.Models;
using MarkdownEditor.Services;
using Xunit;

namespace MarkdownEditor.Tests;

public class RuleTests
{
    private readonly MarkdownFormattingService _service = new();

    [Fact]
    public void Wrapping_puts_a_placeholder_in_an_empty_selection_and_orders_a_reversed_one()
    {
        var document = new TextDocument("abc def");
        // An empty selection at 3 gets placeholder text between the markers, and the result
        // selects the placeholder, 4 to 8, not the markers.
        var result = _service.WrapSelection(document, new TextSelection(3, 3), "*", "*");
        Assert.Equal("abc*text* def", document.Text);
        Assert.Equal((4, 8), (result.Start, result.End));

        // Start 13 after End 10 is put in order, so "def" at 10..13 is wrapped and the result
        // 11..14 covers it inside the backticks.
        result = _service.WrapSelection(document, new TextSelection(13, 10), "`", "`");
        Assert.Equal("abc*text* `def`", document.Text);
        Assert.Equal((11, 14), (result.Start, result.End));
    }

    [Fact]
    public void Wrapping_and_prefixing_keep_an_out_of_range_selection_inside_the_text()
    {
        var document = new TextDocument("ab\ncd");
        _service.WrapSelection(document, new TextSelection(-5, 99), "**", "**");
        Assert.Equal("**ab\ncd**", document.Text);

        // Both ends clamp to the length 9, so the last line, starting at 5, gets the prefix and
        // the result is 5 + 2 = 7.
        var result = _service.AddLinePrefix(document, new TextSelection(99, 99), "> ");
        Assert.Equal("**ab\n> cd**", document.Text);
        Assert.Equal((7, 7), (result.Start, result.End));
    }
}
