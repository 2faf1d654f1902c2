/*
 * Dialog window that asks for a URL. OK trims and validates the entry. A valid entry is stored in
 * Url, IsConfirmed is set and the window closes. An empty or invalid entry shows the error element
 * and keeps the dialog open. Cancel closes with IsConfirmed false, so callers read both properties
 * after the window closes.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace MarkdownEditor.Views;

public partial class UrlInputDialog : Window
{
    public bool IsConfirmed { get; private set; }
    public string Url { get; set; } = string.Empty;

    public UrlInputDialog()
    {
        InitializeComponent();
    }

    public UrlInputDialog(string title, string prompt) : this()
    {
        Title = title;
        // The named prompt element may be null, in which case the prompt is not shown.
        if (PromptText != null)
        {
            PromptText.Text = prompt;
        }
    }

    private void OnOk(object? sender, RoutedEventArgs e)
    {
        // Trimming makes whitespace-only input empty, so it fails the next check.
        var url = UrlTextBox?.Text?.Trim() ?? string.Empty;

        if (string.IsNullOrWhiteSpace(url))
        {
            ShowError();
            return;
        }

        if (!IsValidUrl(url))
        {
            ShowError();
            return;
        }

        Url = url;
        IsConfirmed = true;
        Close();
    }

    private void OnCancel(object? sender, RoutedEventArgs e)
    {
        IsConfirmed = false;
        Close();
    }

    private void ShowError()
    {
        if (ErrorMessage != null)
        {
            ErrorMessage.IsVisible = true;
        }
    }

    private bool IsValidUrl(string url)
    {
        // Allow relative URLs (starting with /)
        if (url.StartsWith("/"))
            return true;

        // Check if it's an absolute URL
        if (url.StartsWith("http://") || url.StartsWith("https://") ||
            url.StartsWith("ftp://") || url.StartsWith("file://"))
        {
            return Uri.TryCreate(url, UriKind.Absolute, out _);
        }

        // Allow any URL that looks like a valid domain/path
        if (url.Contains("."))
        {
            return Uri.TryCreate("https://" + url, UriKind.Absolute, out _);
        }

        // Input with no leading slash, no listed scheme and no dot, such as "localhost", is
        // rejected.
        return false;
    }
}
