/*
 * Shows Markdown text as a scrolling stack of Avalonia controls, and rebuilds the whole stack
 * whenever the text, background, foreground or font size changes. Each rebuild parses the text
 * with a Markdig pipeline built once in the constructor. A new renderer coordinator, carrying the
 * current dark-mode flag and font scale, turns each parsed block into a control. Any parse or
 * render exception becomes a red error line in place of the content.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Markdig;
using Markdig.Syntax;
using MarkdownEditor.Views.Renderers;

namespace MarkdownEditor.Views;

public class MarkdownViewer : UserControl
{
    public static readonly StyledProperty<string?> MarkdownProperty =
        AvaloniaProperty.Register<MarkdownViewer, string?>(nameof(Markdown));

    private readonly StackPanel _container;
    private readonly ScrollViewer _scrollViewer;
    private readonly MarkdownPipeline _pipeline;
    private MarkdownRendererCoordinator? _rendererCoordinator;

    public string? Markdown
    {
        get => GetValue(MarkdownProperty);
        set => SetValue(MarkdownProperty, value);
    }

    public MarkdownViewer()
    {
        _container = new StackPanel { Margin = new Thickness(10) };
        _scrollViewer = new ScrollViewer
        {
            Content = _container,
            HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto
        };

        Content = _scrollViewer;

        _pipeline = new MarkdownPipelineBuilder()
            .UseAdvancedExtensions()
            .Build();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        // Background and font size feed the renderers' colour and size settings, so changing them
        // must rebuild the controls as well as changing the text.
        if (change.Property == MarkdownProperty ||
            change.Property == BackgroundProperty ||
            change.Property == ForegroundProperty ||
            change.Property == FontSizeProperty)
        {
            RenderMarkdown();
        }
    }

    private void RenderMarkdown()
    {
        // Clearing comes first so that empty or whitespace-only text leaves an empty view rather
        // than stale content.
        _container.Children.Clear();

        if (string.IsNullOrWhiteSpace(Markdown))
            return;

        try
        {
            // Dark mode is assumed when the background is not a solid colour brush, such as a null
            // or gradient background.
            var isDarkMode = true;

            if (Background is ISolidColorBrush bg)
            {
                var color = bg.Color;
                // Weighted brightness with integer division, e.g. white gives
                // (255*299+255*587+255*114)/1000 = 255, so light mode, while grey 100,100,100
                // gives 100 < 128, so dark.
                isDarkMode = (color.R * 299 + color.G * 587 + color.B * 114) / 1000 < 128;
            }

            // 14 is the baseline size, so a font size of 21 gives a scale of 1.5.
            var fontScale = FontSize / 14.0;

            _rendererCoordinator = new MarkdownRendererCoordinator(isDarkMode, fontScale);

            var document = Markdig.Markdown.Parse(Markdown, _pipeline);

            foreach (var control in _rendererCoordinator.RenderBlocks(document))
            {
                _container.Children.Add(control);
            }
        }
        catch (Exception ex)
        {
            _container.Children.Add(new TextBlock
            {
                Text = $"Error rendering markdown: {ex.Message}",
                Foreground = Brushes.Red,
                TextWrapping = Avalonia.Media.TextWrapping.Wrap
            });
        }
    }
}
