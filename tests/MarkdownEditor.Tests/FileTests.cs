/*
 * Tests opening, saving, save-as and PDF export, in a headless window or directly on
 * PdfExportService. Each test writes to a random temp path and swaps the view model's storage
 * provider for an NSubstitute fake whose pickers all answer with that path. It then runs the async
 * commands and checks files, tab titles, the selection and error messages. Results that arrive
 * through later UI work are awaited with Ui.WaitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Avalonia.Headless.XUnit;
using Avalonia.Platform.Storage;
using MarkdownEditor.Services;
using MarkdownEditor.ViewModels;
using NSubstitute;
using PdfSharpCore.Pdf.IO;
using Xunit;

namespace MarkdownEditor.Tests;

public class FileTests
{
    /// <summary>
    /// Random names keep repeated or parallel runs from reusing a file.
    /// </summary>
    private static string TempPath(string extension) =>
        Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);

    /// <summary>
    /// The system's file picker, answering every open and save with the given path.
    /// </summary>
    private static IStorageProvider PickerAnswering(string path)
    {
        var file = Substitute.For<IStorageFile>();
        file.Path.Returns(new Uri(path));
        var provider = Substitute.For<IStorageProvider>();
        // ReturnsForAnyArgs makes the default! argument irrelevant, so any picker options get the
        // single fake file.
        provider.OpenFilePickerAsync(default!).ReturnsForAnyArgs(Task.FromResult<IReadOnlyList<IStorageFile>>(new[] { file }));
        provider.SaveFilePickerAsync(default!).ReturnsForAnyArgs(Task.FromResult<IStorageFile?>(file));
        return provider;
    }

    [AvaloniaFact]
    public async Task Open_adds_a_tab_titled_with_the_file_and_selects_an_open_one_again()
    {
        var path = TempPath(".md");
        File.WriteAllText(path, "opened text");
        var (window, vm) = Ui.OpenWindow();
        vm.StorageProvider = PickerAnswering(path);

        await vm.OpenFileCommand.ExecuteAsync(null);
        // The read finishes later, so the test pumps until the new tab, at index 1 after the
        // welcome tab, holds the text.
        Ui.WaitFor(() => vm.Tabs[1].MarkdownContent == "opened text");
        Assert.Equal(Path.GetFileName(path), vm.Tabs[1].DisplayTitle);
        Assert.Same(vm.Tabs[1], vm.SelectedTab);

        // Opening the same path again while the welcome tab is selected must reselect the existing
        // tab rather than add a third.
        vm.SelectedTab = vm.Tabs[0];
        await vm.OpenFileCommand.ExecuteAsync(null);
        Assert.Equal(2, vm.Tabs.Count);
        Assert.Same(vm.Tabs[1], vm.SelectedTab);
    }

    [AvaloniaFact]
    public async Task Save_writes_the_tab_to_its_file_or_goes_through_save_as()
    {
        var path = TempPath(".md");
        var (window, vm) = Ui.OpenWindow();
        vm.StorageProvider = PickerAnswering(path);
        vm.SelectedTab!.MarkdownContent = "first";

        // The welcome tab has no file yet, so Save goes through the picker and writes to path.
        await vm.SaveFileCommand.ExecuteAsync(null);
        Ui.WaitFor(() => File.Exists(path) && File.ReadAllText(path) == "first");
        Ui.WaitFor(() => vm.SelectedTab.DisplayTitle == Path.GetFileName(path));

        // The picker now names another file, so "second" appearing at path shows Save used the
        // tab's own file.
        vm.StorageProvider = PickerAnswering(TempPath(".md"));
        vm.SelectedTab.MarkdownContent = "second";
        // Editing after a save marks the tab dirty, shown as a trailing " *".
        Assert.EndsWith(" *", vm.SelectedTab.DisplayTitle);
        await vm.SaveFileCommand.ExecuteAsync(null);
        Ui.WaitFor(() => File.ReadAllText(path) == "second" && !vm.SelectedTab.IsDirty);

        // A write that fails is told in the window until a save that works.
        vm.SelectedTab.FilePath = Path.Combine(path, "under-a-file.md");
        // The file at path cannot serve as a directory, so this write fails.
        await vm.SaveFileCommand.ExecuteAsync(null);
        Ui.Settle(window);
        // The message must appear in a visible TextBlock of the window, not only on the view
        // model.
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.IsVisible && t.Text == vm.ErrorMessage && t.Text!.StartsWith("Error saving file"));
        vm.SelectedTab.FilePath = path;
        await vm.SaveFileCommand.ExecuteAsync(null);
        // A save that succeeds clears ErrorMessage.
        Assert.Null(vm.ErrorMessage);
    }

    [AvaloniaFact]
    public async Task Save_as_writes_to_the_chosen_path_and_takes_its_name()
    {
        var oldPath = TempPath(".md");
        var newPath = TempPath(".md");
        var (window, vm) = Ui.OpenWindow();
        // The tab already has a file, so Save As must move it to the picked path rather than keep
        // oldPath.
        await vm.SelectedTab!.SaveToFile(oldPath);
        vm.StorageProvider = PickerAnswering(newPath);

        await vm.SaveFileAsCommand.ExecuteAsync(null);
        // Title takes the new file name once the write completes.
        Ui.WaitFor(() => File.Exists(newPath) && vm.SelectedTab.Title == Path.GetFileName(newPath));
        Assert.Equal(newPath, vm.SelectedTab.FilePath);
    }

    [AvaloniaFact]
    public async Task Export_writes_a_pdf_titled_with_the_tab()
    {
        var path = TempPath(".pdf");
        var (window, vm) = Ui.OpenWindow();
        vm.StorageProvider = PickerAnswering(path);

        await vm.ExportToPdfCommand.ExecuteAsync(null);
        using var pdf = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly);
        // The welcome tab's title "Tab 1" becomes the PDF's Info.Title.
        Assert.Equal("Tab 1", pdf.Info.Title);

        vm.StorageProvider = PickerAnswering(Path.Combine(path, "under-a-file.pdf"));
        await vm.ExportToPdfCommand.ExecuteAsync(null);
        // Through the command, an export failure is reported in ErrorMessage instead of thrown.
        Assert.StartsWith("Error exporting to PDF", vm.ErrorMessage);
    }

    [Fact]
    public async Task Pdf_export_flows_long_text_onto_more_pages_and_reports_failures()
    {
        var path = TempPath(".pdf");
        // Eighty repetitions of headings, list items, fenced code, quotes, tables and rules reach
        // every AddBlock case and fill more than one page.
        var markdown = string.Join("\n\n", Enumerable.Range(1, 80).Select(i =>
            $"## Part {i}\n\n- item {i}\n\n```\ncode {i}\n```\n\n> quote {i}\n\n| a | b |\n|---|---|\n| {i} | {i} |\n\n---"));
        await new PdfExportService().ExportToPdfAsync(markdown, path, "Long");

        using var pdf = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly);
        Assert.Equal("Long", pdf.Info.Title);
        Assert.True(pdf.PageCount > 1);

        // Called directly, the service lets the bad path surface as a faulted task.
        await Assert.ThrowsAnyAsync<Exception>(() =>
            new PdfExportService().ExportToPdfAsync("# x", Path.Combine(path, "missing", "x.pdf"), "x"));
    }
}
