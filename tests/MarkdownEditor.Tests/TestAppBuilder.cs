/*
 * Points the headless test runner at the real App, so AvaloniaFact tests load its XAML with no
 * display.
 */
using Avalonia;
using Avalonia.Headless;
using MarkdownEditor;

[assembly: AvaloniaTestApplication(typeof(MarkdownEditor.Tests.TestAppBuilder))]

namespace MarkdownEditor.Tests;

public class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
