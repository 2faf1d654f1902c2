/*
 * Converts the inline content of a Markdig paragraph into Avalonia inline elements appended to a
 * caller's InlineCollection. BuildInlines walks the inline tree and dispatches each node: text
 * becomes a Run, code spans and emphasis become styled Runs, and links become either clickable
 * underlined text or an image inside an InlineUIContainer. Remote images are added empty and
 * filled in by a background download, while other image paths get a bordered placeholder. The
 * dark-mode flag picks each theme-dependent colour.
 */
using System;
using System.IO;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;

namespace MarkdownEditor.Views.Renderers
{
    /// <summary>
    /// Renders Markdown inline elements (emphasis, strong, code, links) to Avalonia controls
    /// </summary>
    public class InlineRenderer
    {
        private readonly bool _isDarkMode;
        private readonly double _fontScale;

        public InlineRenderer(bool isDarkMode = true, double fontScale = 1.0)
        {
            _isDarkMode = isDarkMode;
            _fontScale = fontScale;
        }

        /// <summary>
        /// Appends in document order and recurses into other containers, flattening their children
        /// into the same collection. The EmphasisInline and LinkInline cases must stay ahead of the
        /// ContainerInline case because both derive from it. A null inline adds nothing, and inline
        /// types with no matching case are skipped.
        /// </summary>
        public void BuildInlines(ContainerInline? inline, Avalonia.Controls.Documents.InlineCollection inlines)
        {
            if (inline == null) return;

            foreach (var item in inline)
            {
                switch (item)
                {
                    case LiteralInline literal:
                        inlines.Add(new Avalonia.Controls.Documents.Run(literal.Content.ToString()));
                        break;
                    case CodeInline code:
                        inlines.Add(CreateCodeInline(code.Content));
                        break;
                    // Markdig uses LineBreakInline for soft and hard breaks alike, so every line
                    // break inside a paragraph's source shows as a visible break.
                    case LineBreakInline:
                        inlines.Add(new Avalonia.Controls.Documents.LineBreak());
                        break;
                    case EmphasisInline emphasis:
                        inlines.Add(CreateEmphasisInline(emphasis));
                        break;
                    case LinkInline link:
                        AddLinkInline(link, inlines);
                        break;
                    case ContainerInline container:
                        BuildInlines(container, inlines);
                        break;
                }
            }
        }

        private Avalonia.Controls.Documents.Run CreateCodeInline(string content)
        {
            var run = new Avalonia.Controls.Documents.Run(content);
            run.FontFamily = new FontFamily("Consolas,Courier New,monospace");
            run.Background = new SolidColorBrush(Color.Parse(_isDarkMode ? "#2D2D2D" : "#F0F0F0"));
            run.Foreground = new SolidColorBrush(Color.Parse(_isDarkMode ? "#E8E8E8" : "#333333"));
            return run;
        }

        /// <summary>
        /// The text is flattened by ExtractText, so nested styling is lost and nested code spans
        /// add no text: *a `b` c* renders as italic "a  c". A DelimiterCount of exactly 2, as in
        /// **x**, gives bold; any other count, such as 1 or 3, gives italic.
        /// </summary>
        private Avalonia.Controls.Documents.Run CreateEmphasisInline(EmphasisInline emphasis)
        {
            var text = MarkdownTextHelper.ExtractText(emphasis);
            var run = new Avalonia.Controls.Documents.Run(text);

            if (emphasis.DelimiterCount == 2)
            {
                run.FontWeight = FontWeight.Bold;
            }
            else
            {
                run.FontStyle = FontStyle.Italic;
            }

            return run;
        }

        private void AddLinkInline(LinkInline link, Avalonia.Controls.Documents.InlineCollection inlines)
        {
            // Check for images
            if (link.IsImage)
            {
                AddImageInline(link, inlines);
                return;
            }

            // Regular hyperlink
            AddHyperlinkInline(link, inlines);
        }

        private void AddImageInline(LinkInline link, Avalonia.Controls.Documents.InlineCollection inlines)
        {
            if (link.Url != null && (link.Url.StartsWith("http://") || link.Url.StartsWith("https://")))
            {
                // External image URL
                var image = new Avalonia.Controls.Image
                {
                    Stretch = Stretch.Uniform,
                    MaxWidth = 600,
                    Margin = new Thickness(0, 5, 0, 5)
                };

                // Set tooltip if a title exists
                if (!string.IsNullOrEmpty(link.Title))
                {
                    ToolTip.SetTip(image, link.Title);
                }

                // Not awaited: the call returns at its first await and the download finishes in
                // the background.
                LoadImageAsync(image, link.Url);
                inlines.Add(new Avalonia.Controls.Documents.InlineUIContainer { Child = image });
            }
            else
            {
                // Local image file placeholder
                var placeholder = CreateLocalImagePlaceholder(link);
                inlines.Add(new Avalonia.Controls.Documents.InlineUIContainer { Child = placeholder });
            }
        }

        /// <summary>
        /// The alt text is the image's child inlines flattened by ExtractText. The tooltip shows
        /// the title with the path on a second line, else "Local image: " plus the URL, and is
        /// omitted when both title and URL are empty.
        /// </summary>
        private Border CreateLocalImagePlaceholder(LinkInline link)
        {
            var altText = MarkdownTextHelper.ExtractText(link);

            var placeholder = new Border
            {
                Background = new SolidColorBrush(Color.Parse(_isDarkMode ? "#2D2D2D" : "#F0F0F0")),
                BorderBrush = new SolidColorBrush(Color.Parse("#4A90E2")),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 4),
                Margin = new Thickness(0, 5, 0, 5),
                Child = new TextBlock
                {
                    Text = $"🖼️ {altText}",
                    Foreground = new SolidColorBrush(Color.Parse("#4A90E2")),
                    FontStyle = FontStyle.Italic
                }
            };

            // Show image path in tooltip
            if (!string.IsNullOrEmpty(link.Title))
            {
                ToolTip.SetTip(placeholder, link.Title + "\nPath: " + link.Url);
            }
            else if (!string.IsNullOrEmpty(link.Url))
            {
                ToolTip.SetTip(placeholder, "Local image: " + link.Url);
            }

            return placeholder;
        }

        /// <summary>
        /// The link text is flattened by ExtractText into one underlined TextBlock, so styling
        /// inside the link is not kept. A press opens the URL only when it parses as an absolute
        /// URI with an http, https or mailto scheme; relative links and other schemes do nothing.
        /// UseShellExecute lets the operating system's default handler open it.
        /// </summary>
        private void AddHyperlinkInline(LinkInline link, Avalonia.Controls.Documents.InlineCollection inlines)
        {
            var textBlock = new TextBlock
            {
                Text = MarkdownTextHelper.ExtractText(link),
                Foreground = new SolidColorBrush(Color.Parse(_isDarkMode ? "#8AB4F8" : "#1A73E8")),
                TextDecorations = Avalonia.Media.TextDecorations.Underline,
                Cursor = new Cursor(StandardCursorType.Hand)
            };

            // Add click handler to open URL
            textBlock.PointerPressed += (s, e) =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(link.Url)
                        && Uri.TryCreate(link.Url, UriKind.Absolute, out var uri)
                        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto))
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {
                            FileName = link.Url,
                            UseShellExecute = true
                        });
                    }
                }
                catch
                {
                    // Silently ignore URL open errors
                }
            };

            inlines.Add(new Avalonia.Controls.Documents.InlineUIContainer { Child = textBlock });
        }

        /// <summary>
        /// The body is copied into a MemoryStream so the Bitmap decodes from a complete, seekable
        /// buffer; Position goes back to 0 because the copy leaves it at the end, where decoding
        /// would find no data. A network error, non-success status or undecodable data is written
        /// to the console and leaves the Image without a source.
        /// </summary>
        private async static void LoadImageAsync(Avalonia.Controls.Image image, string url)
        {
            try
            {
                using var httpClient = new HttpClient();
                var response = await httpClient.GetAsync(url);
                response.EnsureSuccessStatusCode();

                using var stream = await response.Content.ReadAsStreamAsync();
                using var memoryStream = new MemoryStream();
                await stream.CopyToAsync(memoryStream);
                memoryStream.Position = 0;

                image.Source = new Bitmap(memoryStream);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to load image from {url}: {ex.Message}");
            }
        }
    }
}
