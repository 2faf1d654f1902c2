/*
 * Exports markdown to a PDF inside a thread-pool task. Markdig parses the text with the advanced
 * extensions, and AddBlock turns each top-level block into MigraDoc paragraphs through AddText,
 * recursing into lists and quotes with a deeper indent. The renderer then lays the paragraphs out
 * and saves the file. Inline formatting becomes plain text, and block kinds with no case add
 * nothing.
 */
using System.Linq;
using System.Threading.Tasks;
using Markdig;
using Markdig.Extensions.Tables;
using Markdig.Syntax;
using MarkdownEditor.Views.Renderers;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;

namespace MarkdownEditor.Services
{
    /// <summary>
    /// Writes the markdown's blocks as text on PDF pages with MigraDocCore.
    /// </summary>
    public class PdfExportService : IPdfExportService
    {
        public Task ExportToPdfAsync(string markdown, string outputPath, string title)
        {
            // Task.Run keeps parsing and rendering off the caller's thread. An exception, such as
            // a save to a path that cannot be created, faults the returned task instead of
            // throwing at the call.
            return Task.Run(() =>
            {
                var document = new Document();
                document.Info.Title = title;
                // Paragraphs take this Normal style font unless a case overrides it, as code
                // blocks do.
                document.Styles[StyleNames.Normal].Font.Name = "DejaVu Sans";
                var section = document.AddSection();

                var pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();
                foreach (var block in Markdown.Parse(markdown, pipeline))
                {
                    AddBlock(section, block, 0, string.Empty);
                }

                var renderer = new PdfDocumentRenderer(true) { Document = document };
                renderer.RenderDocument();
                renderer.PdfDocument.Save(outputPath);
            });
        }

        /// <summary>
        /// Indent is in points; prefix is a list item's bullet or number, put before its first block.
        /// </summary>
        private static void AddBlock(Section section, Block block, double indent, string prefix)
        {
            switch (block)
            {
                case HeadingBlock heading:
                    var headingParagraph = AddText(section, prefix + MarkdownTextHelper.ExtractText(heading.Inline), indent);
                    // Level 1 gives 20 points and level 2 gives 18, down to 10 at level 6.
                    headingParagraph.Format.Font.Size = 22 - 2 * heading.Level;
                    headingParagraph.Format.Font.Bold = true;
                    break;
                case ParagraphBlock paragraph:
                    AddText(section, prefix + MarkdownTextHelper.ExtractText(paragraph.Inline), indent);
                    break;
                case CodeBlock code:
                    AddText(section, code.Lines.ToString(), indent).Format.Font.Name = "DejaVu Sans Mono";
                    break;
                case ListBlock list:
                    var number = 1;
                    foreach (var item in list.OfType<ListItemBlock>())
                    {
                        // An ordered list of two items yields "1. " and "2. "; unordered items get
                        // a bullet.
                        var marker = list.IsOrdered ? $"{number++}. " : "• ";
                        foreach (var child in item)
                        {
                            AddBlock(section, child, indent + 15, marker);
                            // Only an item's first child block carries the marker, so later blocks
                            // of the item follow unmarked at the same indent; a nested list adds
                            // another 15 points.
                            marker = string.Empty;
                        }
                    }
                    break;
                case QuoteBlock quote:
                    foreach (var child in quote)
                    {
                        // A quote is shown only by its 15-point indent.
                        AddBlock(section, child, indent + 15, string.Empty);
                    }
                    break;
                case Table table:
                    // Each row becomes one paragraph of its cells' paragraph text joined by " | ",
                    // so cells a and b give "a | b".
                    foreach (var row in table.OfType<TableRow>())
                    {
                        var cells = row.OfType<TableCell>().Select(cell =>
                            string.Join(" ", cell.OfType<ParagraphBlock>().Select(p => MarkdownTextHelper.ExtractText(p.Inline))));
                        AddText(section, string.Join(" | ", cells), indent);
                    }
                    break;
                case ThematicBreakBlock:
                    // An empty paragraph with a 1-point bottom border draws the rule.
                    section.AddParagraph().Format.Borders.Bottom.Width = 1;
                    break;
            }
        }

        /// <summary>
        /// Every text paragraph gets the indent and 6 points of space after it; callers restyle the
        /// returned paragraph.
        /// </summary>
        private static Paragraph AddText(Section section, string text, double indent)
        {
            var paragraph = section.AddParagraph(text);
            paragraph.Format.LeftIndent = indent;
            paragraph.Format.SpaceAfter = 6;
            return paragraph;
        }
    }
}
