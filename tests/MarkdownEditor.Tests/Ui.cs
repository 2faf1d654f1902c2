using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaEdit;
using MarkdownEditor.ViewModels;
using MarkdownEditor.Views;
using Xunit;

namespace MarkdownEditor.Tests;

/// <summary>
/// Opens the main window as App does and drives it as a user would.
/// </summary>
internal static class Ui
{
    public static (MainWindow Window, MainWindowViewModel Vm) OpenWindow(string? initialFilePath = null)
    {
        var vm = new MainWindowViewModel(initialFilePath: initialFilePath);
        var window = new MainWindow { DataContext = vm };
        window.Show();
        Settle(window);
        return (window, vm);
    }

    public static void Settle(Window window)
    {
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Pumps the UI thread until the condition holds, for work that ends on another thread.
    /// </summary>
    public static void WaitFor(Func<bool> condition)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(10))
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
        Assert.True(condition());
    }

    public static TextEditor Editor(Window window) =>
        window.GetVisualDescendants().OfType<TextEditor>().Single(e => e.IsVisible);

    public static MarkdownViewer Viewer(Window window) =>
        window.GetVisualDescendants().OfType<MarkdownViewer>().Single();

    public static Button ToolbarButton(Window window, string text) =>
        window.GetVisualDescendants().OfType<Button>()
            .Single(b => b.Classes.Contains("toolbar-btn") && (b.Content as string ?? "Pretty") == text);

    /// <summary>
    /// A real press and release on the control's centre, so the window's own pointer handlers run.
    /// </summary>
    public static void Click(Window window, Control control)
    {
        var centre = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(centre, MouseButton.Left);
        window.MouseUp(centre, MouseButton.Left);
        Settle(window);
    }

    public static NativeMenuItem MenuItem(Window window, string menu, string item) =>
        NativeMenu.GetMenu(window)!.Items.OfType<NativeMenuItem>().Single(m => m.Header == menu)
            .Menu!.Items.OfType<NativeMenuItem>().Single(m => m.Header == item);
}
