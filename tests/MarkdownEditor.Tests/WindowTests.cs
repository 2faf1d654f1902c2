/*
 * Drives the main window headlessly as a user would, through key presses, toolbar clicks, native
 * menu items and the URL dialog. Each test then checks both the view model and the visible
 * controls. Each test opens a fresh window through Ui.OpenWindow, which starts with one welcome
 * tab titled "Tab 1". The private helpers find a tab's close button and open or answer the dialog.
 */
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.VisualTree;
using MarkdownEditor.Views;
using Xunit;

namespace MarkdownEditor.Tests;

public class WindowTests
{
    [AvaloniaFact]
    public void Start_shows_one_welcome_tab_or_the_given_file()
    {
        var (window, vm) = Ui.OpenWindow();
        Assert.Equal("Tab 1", Assert.Single(vm.Tabs).DisplayTitle);
        Assert.StartsWith("# Welcome", Ui.Editor(window).Document.Text);

        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".md");
        File.WriteAllText(path, "# From disk");
        (window, vm) = Ui.OpenWindow(path);
        // The file loads after the window opens, so the test waits for the content before checking
        // the title.
        Ui.WaitFor(() => vm.Tabs[0].MarkdownContent == "# From disk");
        Assert.Equal(Path.GetFileName(path), Assert.Single(vm.Tabs).DisplayTitle);
    }

    [AvaloniaFact]
    public void New_tab_key_binding_and_menu_add_and_select_numbered_tabs()
    {
        var (window, vm) = Ui.OpenWindow();
        // Meta+T and the File menu's New Tab each add a numbered tab and select it.
        window.KeyPressQwerty(PhysicalKey.T, RawInputModifiers.Meta);
        Ui.MenuItem(window, "_File", "_New Tab").Command!.Execute(null);

        Assert.Equal(new[] { "Tab 1", "Tab 2", "Tab 3" }, vm.Tabs.Select(t => t.Title));
        Assert.Same(vm.Tabs[2], vm.SelectedTab);
    }

    [AvaloniaFact]
    public void Close_button_selects_the_left_neighbour_and_keeps_the_last_tab()
    {
        var (window, vm) = Ui.OpenWindow();
        vm.AddNewTabCommand.Execute(null);
        vm.AddNewTabCommand.Execute(null);
        // With the middle tab selected, closing it must fall back to its left neighbour, Tab 1.
        vm.SelectedTab = vm.Tabs[1];
        Ui.Settle(window);

        // The button's command runs with the button's own CommandParameter, as a click would pass
        // it.
        CloseButtonOf(window, "Tab 2").Command!.Execute(CloseButtonOf(window, "Tab 2").CommandParameter);
        Assert.Equal(new[] { "Tab 1", "Tab 3" }, vm.Tabs.Select(t => t.Title));
        Assert.Same(vm.Tabs[0], vm.SelectedTab);

        // Closing a tab that is not selected leaves the selection; the last tab cannot be closed.
        vm.CloseTabCommand.Execute(vm.Tabs[1]);
        vm.CloseTabCommand.Execute(vm.Tabs[0]);
        Assert.Equal("Tab 1", Assert.Single(vm.Tabs).Title);
        Assert.Same(vm.Tabs[0], vm.SelectedTab);
    }

    /// <summary>
    /// Picks the TabItem whose header shows the title and returns the single Button inside it.
    /// </summary>
    private static Button CloseButtonOf(Window window, string title) =>
        window.GetVisualDescendants().OfType<TabItem>()
            .Single(t => t.GetVisualDescendants().OfType<TextBlock>().Any(b => b.Text == title))
            .GetVisualDescendants().OfType<Button>().Single();

    [AvaloniaFact]
    public void Typing_in_the_editor_marks_the_tab_dirty()
    {
        var (window, vm) = Ui.OpenWindow();
        var editor = Ui.Editor(window);
        // Focus goes to the TextArea so that KeyTextInput reaches the editor as typed text.
        editor.TextArea.Focus();
        window.KeyTextInput("x");

        // Typed text flows back into MarkdownContent, and the change adds " *" to the title.
        Assert.Contains("x", vm.SelectedTab!.MarkdownContent);
        Assert.Equal("Tab 1 *", vm.SelectedTab.DisplayTitle);
    }

    [AvaloniaFact]
    public void Toolbar_buttons_format_the_selected_word()
    {
        var (window, vm) = Ui.OpenWindow();
        var editor = Ui.Editor(window);
        editor.Document.Text = "one two";
        // Select(4, 3) covers "two", which Bold wraps in double asterisks.
        editor.Select(4, 3);
        Ui.Click(window, Ui.ToolbarButton(window, "Bold"));
        Assert.Equal("one **two**", editor.Document.Text);

        // A bare caret at offset 2 is enough for H2 to prefix the whole line.
        editor.Select(2, 0);
        Ui.Click(window, Ui.ToolbarButton(window, "H2"));
        Assert.Equal("## one **two**", editor.Document.Text);
    }

    [AvaloniaFact]
    public void Link_and_image_buttons_insert_from_the_url_dialog()
    {
        var (window, vm) = Ui.OpenWindow();
        var editor = Ui.Editor(window);
        editor.Document.Text = "see docs";
        editor.Select(4, 4);

        var dialog = OpenDialog(window, "Link");
        // An invalid URL keeps the dialog open and shows its error text.
        dialog.FindControl<TextBox>("UrlTextBox")!.Text = "not a url";
        Press(dialog, "OK");
        Assert.True(dialog.FindControl<TextBlock>("ErrorMessage")!.IsVisible);
        Assert.True(dialog.IsVisible);
        // Surrounding spaces are trimmed, and the selected "docs" becomes the link text.
        dialog.FindControl<TextBox>("UrlTextBox")!.Text = " https://example.com ";
        Press(dialog, "OK");
        Assert.Equal("see [docs](https://example.com)", editor.Document.Text);

        editor.Select(0, 0);
        // Cancel leaves the text unchanged.
        Press(OpenDialog(window, "Image"), "Cancel");
        Assert.Equal("see [docs](https://example.com)", editor.Document.Text);
        dialog = OpenDialog(window, "Image");
        // With an empty selection at 0, the image is inserted at the caret with "image" as its alt
        // text.
        dialog.FindControl<TextBox>("UrlTextBox")!.Text = "/pic.png";
        Press(dialog, "OK");
        Assert.Equal("![image](/pic.png)see [docs](https://example.com)", editor.Document.Text);
    }

    private static UrlInputDialog OpenDialog(Window window, string button)
    {
        Ui.Click(window, Ui.ToolbarButton(window, button));
        // The dialog is found as a window owned by the main window.
        return window.OwnedWindows.OfType<UrlInputDialog>().Single();
    }

    private static void Press(Window dialog, string button)
    {
        // Raising Click directly runs the button's handler without pointer input, and Settle then
        // processes what it queued.
        dialog.GetVisualDescendants().OfType<Button>().Single(b => (string?)b.Content == button)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Ui.Settle(dialog);
    }

    [AvaloniaFact]
    public void Raw_and_pretty_buttons_switch_between_editor_and_viewer()
    {
        var (window, vm) = Ui.OpenWindow();
        // Pretty hides every editor and shows the viewer, whose first bold TextBlock is the
        // welcome heading.
        Ui.Click(window, Ui.ToolbarButton(window, "Pretty"));
        var viewer = Ui.Viewer(window);
        Assert.True(viewer.IsVisible);
        Assert.DoesNotContain(window.GetVisualDescendants().OfType<AvaloniaEdit.TextEditor>(), e => e.IsVisible);
        Assert.Equal("Welcome to Markdown Editor",
            viewer.GetVisualDescendants().OfType<TextBlock>().First(t => t.FontWeight == FontWeight.Bold).Text);
        // The button of the current mode carries the "active" class.
        Assert.Contains("active", Ui.ToolbarButton(window, "Pretty").Classes);

        Ui.Click(window, Ui.ToolbarButton(window, "Raw"));
        Assert.False(viewer.IsVisible);
        Assert.True(Ui.Editor(window).IsVisible);
    }

    [AvaloniaFact]
    public void Theme_toggle_recolours_window_editor_and_pretty_view()
    {
        var (window, vm) = Ui.OpenWindow();
        // A fenced block gives the pretty view a code Border whose colour can be checked after the
        // theme toggle.
        vm.SelectedTab!.MarkdownContent = "```\ncode\n```";
        Ui.Click(window, Ui.ToolbarButton(window, "Theme"));
        vm.SelectedTab.SetPrettyViewCommand.Execute(null);
        Ui.Settle(window);

        // After one toggle from the starting theme, the window is white and code blocks use
        // #F0F0F0.
        Assert.Equal(Colors.White, ((ISolidColorBrush)((Panel)window.Content!).Background!).Color);
        var codeBlock = Ui.Viewer(window).GetVisualDescendants().OfType<Border>().First(b => b.Child is TextBlock { Text: "code" });
        Assert.Equal(Color.Parse("#F0F0F0"), ((ISolidColorBrush)codeBlock.Background!).Color);

        vm.SelectedTab.SetRawViewCommand.Execute(null);
        Ui.Settle(window);
        // The editor, shown again, uses the same white background.
        Assert.Equal(Colors.White, ((ISolidColorBrush)Ui.Editor(window).Background!).Color);
    }

    [AvaloniaFact]
    public void Text_size_buttons_set_editor_and_viewer_font_size()
    {
        var (window, vm) = Ui.OpenWindow();
        // Large sets a font size of 18 on both the editor and the viewer.
        Ui.Click(window, Ui.ToolbarButton(window, "Large"));
        Assert.Equal(18, Ui.Editor(window).FontSize);
        Assert.Equal(18, Ui.Viewer(window).FontSize);
    }

    [AvaloniaFact]
    public void Edit_and_view_menus_act_on_the_editor_and_the_current_tab()
    {
        var (window, vm) = Ui.OpenWindow();
        var editor = Ui.Editor(window);
        editor.Document.Text = "alpha beta";
        editor.Select(0, 5);
        Ui.MenuItem(window, "_Edit", "_Copy").Command!.Execute(null);
        editor.Select(10, 0);
        // The paste at offset 10 lands through later UI work, so the test waits for it.
        Ui.MenuItem(window, "_Edit", "_Paste").Command!.Execute(null);
        Ui.WaitFor(() => editor.Document.Text == "alpha betaalpha");

        // Cutting the six characters "alpha " leaves "betaalpha".
        editor.Select(0, 6);
        Ui.MenuItem(window, "_Edit", "Cu_t").Command!.Execute(null);
        Ui.WaitFor(() => editor.Document.Text == "betaalpha");
        Ui.MenuItem(window, "_Edit", "Select _All").Command!.Execute(null);
        Assert.Equal("betaalpha", editor.SelectedText);

        // The View menu item flips IsPrettyView on each run, and Meta+P turns it back on.
        var toggle = Ui.MenuItem(window, "_View", "Toggle Raw/Pretty").Command!;
        toggle.Execute(null);
        Assert.True(vm.SelectedTab!.IsPrettyView);
        toggle.Execute(null);
        Assert.False(vm.SelectedTab.IsPrettyView);
        window.KeyPressQwerty(PhysicalKey.P, RawInputModifiers.Meta);
        Assert.True(vm.SelectedTab.IsPrettyView);
    }
}
