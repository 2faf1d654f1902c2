/*
 * Holds the state of a tabbed Markdown editor window: the open tabs, the selected tab, the theme
 * and the text size. It exposes toolkit-generated commands to add, close, open, save and export
 * tabs. The open, save and export commands need StorageProvider to be assigned from outside, and
 * they return without doing anything while it is null. Save and export clear ErrorMessage when
 * they start and set it if they fail, while open failures are only written to the console. Colours
 * and font sizes are computed properties, and the partial change hooks raise PropertyChanged for
 * them whenever IsDarkMode or TextSize changes.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MarkdownEditor.Services;

namespace MarkdownEditor.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Null until assigned; every file command checks it before showing a picker.
    /// </summary>
    public IStorageProvider? StorageProvider { get; set; }

    [ObservableProperty]
    private ObservableCollection<MarkdownTabViewModel> _tabs = new();

    [ObservableProperty]
    private MarkdownTabViewModel? _selectedTab;

    [ObservableProperty]
    private bool _isDarkMode = true;

    /// <summary>
    /// The three set commands only assign "Small", "Medium" or "Large"; any other value falls
    /// through to 14 in both font size switches.
    /// </summary>
    [ObservableProperty]
    private string _textSize = "Small"; // Small, Medium, Large

    /// <summary>
    /// Why the last save or export failed, shown in the window until the next one starts.
    /// </summary>
    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// Fixed at construction; a new PdfExportService is used when none is passed in.
    /// </summary>
    private readonly IPdfExportService _pdfExportService;

    /// <summary>
    /// Always leaves at least one tab, and it is selected: either the initial file if that path
    /// exists, or a fresh empty tab.
    /// </summary>
    public MainWindowViewModel(IPdfExportService? pdfExportService = null, string? initialFilePath = null)
    {
        _pdfExportService = pdfExportService ?? new PdfExportService();

        // Check if we should open an initial file, otherwise create new tab
        if (!string.IsNullOrEmpty(initialFilePath) && File.Exists(initialFilePath))
        {
            var tab = new MarkdownTabViewModel();
            tab.LoadFromFile(initialFilePath);
            Tabs.Add(tab);
            SelectedTab = tab;
        }
        else
        {
            AddNewTab();
        }
    }

    [RelayCommand]
    private void AddNewTab()
    {
        // Titles are numbered from the current count, so they can repeat. For example, with "Tab
        // 1" and "Tab 2" open, closing "Tab 1" and adding a tab gives a second "Tab 2".
        var newTab = new MarkdownTabViewModel
        {
            Title = $"Tab {Tabs.Count + 1}"
        };
        Tabs.Add(newTab);
        SelectedTab = newTab;
    }

    [RelayCommand]
    private void CloseTab(MarkdownTabViewModel? tab)
    {
        if (tab == null) return;
        
        // The last remaining tab is never closed, so the window always has a tab to select.
        if (Tabs.Count > 1)
        {
            // The index is read before removal so that a neighbour can be chosen. Removing index 2
            // selects the tab that was at index 1. Removing index 0 selects the tab that moved
            // into index 0, which was the next one.
            var index = Tabs.IndexOf(tab);
            Tabs.Remove(tab);
            
            // Select adjacent tab
            if (SelectedTab == tab)
            {
                SelectedTab = Tabs[Math.Max(0, index - 1)];
            }
        }
    }

    [RelayCommand]
    private async Task OpenFile()
    {
        if (StorageProvider == null)
        {
            Console.WriteLine("StorageProvider not available");
            return;
        }

        try
        {
            var result = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Open Markdown File",
                AllowMultiple = false,
                FileTypeFilter = new[] 
                { 
                    new FilePickerFileType("Markdown Files") 
                    { 
                        Patterns = new[] { "*.md", "*.markdown" } 
                    },
                    FilePickerFileTypes.TextPlain,
                    FilePickerFileTypes.All
                }
            });

            // A cancelled picker returns an empty list, so nothing is opened.
            if (result.Count > 0)
            {
                var file = result[0];
                var filePath = file.Path.LocalPath;

                // Check if file is already open in another tab
                var existingTab = Tabs.FirstOrDefault(t => t.FilePath == filePath);
                if (existingTab != null)
                {
                    SelectedTab = existingTab;
                    return;
                }

                // Create new tab
                var tab = new MarkdownTabViewModel();
                tab.LoadFromFile(filePath);
                Tabs.Add(tab);
                SelectedTab = tab;
            }
        }
        catch (Exception ex)
        {
            // Failures are only logged, so ErrorMessage keeps whatever the last save or export
            // left there.
            Console.WriteLine($"Error opening file: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task SaveFile()
    {
        if (SelectedTab == null || StorageProvider == null) return;
        ErrorMessage = null;

        try
        {
            // A tab that has never been saved goes to SaveFileAs, which clears ErrorMessage again
            // and catches its own errors. The catch below therefore mostly sees write failures on
            // an existing path.
            if (string.IsNullOrEmpty(SelectedTab.FilePath))
            {
                // No existing file, do Save As
                await SaveFileAs();
            }
            else
            {
                await SelectedTab.SaveToFile(SelectedTab.FilePath);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error saving file: {ex.Message}");
            ErrorMessage = $"Error saving file: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task SaveFileAs()
    {
        if (SelectedTab == null || StorageProvider == null) return;
        ErrorMessage = null;

        try
        {
            var result = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Save Markdown File",
                SuggestedFileName = string.IsNullOrEmpty(SelectedTab.FilePath) 
                    ? "untitled.md" 
                    : System.IO.Path.GetFileName(SelectedTab.FilePath),
                FileTypeChoices = new[] 
                { 
                    new FilePickerFileType("Markdown Files") 
                    { 
                        Patterns = new[] { "*.md", "*.markdown" } 
                    },
                    FilePickerFileTypes.TextPlain
                }
            });

            // Null when the picker is cancelled; nothing is written and ErrorMessage stays
            // cleared.
            if (result != null)
            {
                await SelectedTab.SaveToFile(result.Path.LocalPath);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error saving file: {ex.Message}");
            ErrorMessage = $"Error saving file: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task ExportToPdf()
    {
        if (SelectedTab == null || StorageProvider == null) return;
        ErrorMessage = null;

        try
        {
            // The suggested name keeps the source file's name and swaps its extension, for example
            // "notes.md" becomes "notes.pdf". An unsaved tab is offered "document.pdf".
            var result = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Export to PDF",
                SuggestedFileName = string.IsNullOrEmpty(SelectedTab.FilePath) 
                    ? "document.pdf" 
                    : System.IO.Path.GetFileNameWithoutExtension(SelectedTab.FilePath) + ".pdf",
                FileTypeChoices = new[] 
                { 
                    new FilePickerFileType("PDF Document") 
                    { 
                        Patterns = new[] { "*.pdf" } 
                    }
                }
            });

            if (result != null)
            {
                // An empty tab title would give the PDF no title, so a fixed one is used instead.
                var title = string.IsNullOrEmpty(SelectedTab.Title) ? "Markdown Document" : SelectedTab.Title;
                await _pdfExportService.ExportToPdfAsync(SelectedTab.MarkdownContent, result.Path.LocalPath, title);
                
                Console.WriteLine($"PDF exported successfully to: {result.Path.LocalPath}");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error exporting to PDF: {ex.Message}");
            ErrorMessage = $"Error exporting to PDF: {ex.Message}";
        }
    }

    [RelayCommand]
    private void ToggleTheme()
    {
        // Setting the generated property runs OnIsDarkModeChanged, which refreshes every colour
        // binding.
        IsDarkMode = !IsDarkMode;
    }

    // Theme colors
    public string BackgroundColor => IsDarkMode ? "#1E1E1E" : "#FFFFFF";
    /// <summary>
    /// Each colour is a hex string with a dark and a light variant. Any new colour property must
    /// also be added to OnIsDarkModeChanged, or the view keeps showing the old value after a theme
    /// switch.
    /// </summary>
    public string SecondaryBackgroundColor => IsDarkMode ? "#252526" : "#F3F3F3";
    public string TertiaryBackgroundColor => IsDarkMode ? "#2D2D2D" : "#E8E8E8";
    public string BorderColor => IsDarkMode ? "#3E3E42" : "#CCCCCC";
    public string ForegroundColor => IsDarkMode ? "#D4D4D4" : "#333333";
    public string SecondaryForegroundColor => IsDarkMode ? "#CCCCCC" : "#666666";
    public string ActiveBackgroundColor => IsDarkMode ? "#505050" : "#D0D0D0";
    public string HoverBackgroundColor => IsDarkMode ? "#3E3E42" : "#E0E0E0";
    public string LineNumberColor => IsDarkMode ? "#858585" : "#999999";

    // Text sizes
    public double EditorFontSize => TextSize switch
    {
        "Small" => 14,
        "Medium" => 16,
        "Large" => 18,
        _ => 14
    };

    /// <summary>
    /// Uses the same mapping as EditorFontSize, so "Medium" gives 16 for both the editor and the
    /// content.
    /// </summary>
    public double ContentFontSize => TextSize switch
    {
        "Small" => 14,
        "Medium" => 16,
        "Large" => 18,
        _ => 14
    };

    // Text size commands
    [RelayCommand]
    private void SetTextSizeSmall() => TextSize = "Small";

    [RelayCommand]
    private void SetTextSizeMedium() => TextSize = "Medium";

    [RelayCommand]
    private void SetTextSizeLarge() => TextSize = "Large";

    // Notify color changes when IsDarkMode changes
    partial void OnIsDarkModeChanged(bool value)
    {
        // The computed colours have no backing field, so they are not notified on their own. Each
        // one must be raised here or bindings keep the previous theme.
        OnPropertyChanged(nameof(BackgroundColor));
        OnPropertyChanged(nameof(SecondaryBackgroundColor));
        OnPropertyChanged(nameof(TertiaryBackgroundColor));
        OnPropertyChanged(nameof(BorderColor));
        OnPropertyChanged(nameof(ForegroundColor));
        OnPropertyChanged(nameof(SecondaryForegroundColor));
        OnPropertyChanged(nameof(ActiveBackgroundColor));
        OnPropertyChanged(nameof(HoverBackgroundColor));
        OnPropertyChanged(nameof(LineNumberColor));
    }

    // Notify font size changes when TextSize changes
    partial void OnTextSizeChanged(string value)
    {
        // Both sizes derive from TextSize only, so they are refreshed together here. A new size
        // property based on TextSize needs its own line.
        OnPropertyChanged(nameof(EditorFontSize));
        OnPropertyChanged(nameof(ContentFontSize));
    }
}
