/*
 * Loads the XAML-declared application. Under the classic desktop lifetime only, it creates the
 * main window bound to a new view model. That view model's initial file path is the first
 * command-line argument, or null when there are none.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using MarkdownEditor.ViewModels;
using MarkdownEditor.Views;

namespace MarkdownEditor;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow
            {
                DataContext = new MainWindowViewModel(initialFilePath: desktop.Args?.FirstOrDefault())
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
