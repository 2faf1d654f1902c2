/*
 * Holds the state of one editor tab: a TextDocument, its file path, title, dirty flag and raw or
 * pretty view mode. The document's TextChanged handler marks the tab dirty and refreshes
 * SafeMarkdownContent, so load and save clear IsDirty only after touching the text. Formatting
 * commands pass the shared Selection to the formatting service and copy the returned range back
 * into it, while the hyperlink and image helpers edit the document directly. File access goes
 * through IFileService.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MarkdownEditor.Services;
using AvaloniaEdit.Document;
using MarkdownEditor.Models;

namespace MarkdownEditor.ViewModels
{
    public partial class MarkdownTabViewModel : ViewModelBase
    {
        private readonly IFileService _fileService;
        private readonly IMarkdownFormattingService _formattingService;
        private readonly TextDocument _document;

        [ObservableProperty] private string _title = "Untitled";
        [ObservableProperty] private bool _isPrettyView;
        [ObservableProperty] private string? _filePath;
        [ObservableProperty] private bool _isDirty;
        public TextSelection Selection { get; } = new TextSelection();
        
        public MarkdownTabViewModel(IFileService? fileService = null, IMarkdownFormattingService? formattingService = null)
        {
            // Missing services fall back to the concrete implementations, so the tab works without
            // injection.
            _fileService = fileService ?? new FileService();
            _formattingService = formattingService ?? new MarkdownFormattingService();
            _document = new TextDocument("# Welcome to Markdown Editor\n\nStart editing...");
            
            // Subscribed after the welcome text is set, so a new tab starts clean. Every later
            // edit, including setting Text through MarkdownContent or LoadFromFile, sets IsDirty.
            _document.TextChanged += (s, e) =>
            {
                IsDirty = true;
                OnPropertyChanged(nameof(SafeMarkdownContent));
            };
        }

        public TextDocument Document => _document;

        public string MarkdownContent
        {
            get => _document.Text;
            set 
            {
                if (_document.Text != value)
                {
                    // Replacing Text also fires TextChanged, which marks the tab dirty.
                    _document.Text = value;
                    OnPropertyChanged(nameof(SafeMarkdownContent));
                }
            }
        }

        public string SafeMarkdownContent
        {
            get
            {
                try
                {
                    var content = _document.Text;
                    // Whitespace-only content is shown as empty, and any exception while reading
                    // the text yields a fixed error message instead of propagating.
                    if (string.IsNullOrWhiteSpace(content))
                        return string.Empty;
                    return content;
                }
                catch
                {
                    return "Error rendering markdown";
                }
            }
        }

        public string ViewModeText => IsPrettyView ? "Pretty" : "Raw";

        /// <summary>
        /// A trailing " *" marks unsaved changes. The two partial change hooks below re-raise this
        /// property because it is computed from Title and IsDirty.
        /// </summary>
        public string DisplayTitle => IsDirty ? $"{Title} *" : Title;

        partial void OnTitleChanged(string value)
        {
            OnPropertyChanged(nameof(DisplayTitle));
        }

        partial void OnIsDirtyChanged(bool value)
        {
            OnPropertyChanged(nameof(DisplayTitle));
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Failures are caught and written to the
        /// console, and FilePath is assigned before the read, so it keeps the new path even when
        /// reading fails.
        /// </summary>
        public async void LoadFromFile(string path)
        {
            try
            {
                FilePath = path;
                var content = await _fileService.ReadFileAsync(path);
                _document.Text = content;
                Title = _fileService.GetFileName(path);
                // Must follow the Text assignment, whose TextChanged event has just set IsDirty to
                // true.
                IsDirty = false;
                OnPropertyChanged(nameof(SafeMarkdownContent));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading file {path}: {ex.Message}");
            }
        }

        public async Task SaveToFile(string path)
        {
            try
            {
                FilePath = path;
                await _fileService.WriteFileAsync(path, _document.Text);
                Title = _fileService.GetFileName(path);
                IsDirty = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving file {path}: {ex.Message}");
                // Rethrown after logging so the caller can react to a failed save. Title and
                // IsDirty keep their earlier values.
                throw;
            }
        }

        /// <summary>
        /// RelayCommand generates a FormatBoldCommand property, and the same holds for each command
        /// method below. Each one copies the returned range into Selection so the bound caret
        /// follows the edit.
        /// </summary>
        [RelayCommand]
        private void FormatBold()
        {
            var result = _formattingService.WrapSelection(_document, Selection, "**", "**");
            Selection.CopyFrom(result);
        }

        [RelayCommand]
        private void FormatItalic()
        {
            var result = _formattingService.WrapSelection(_document, Selection, "*", "*");
            Selection.CopyFrom(result);
        }

        [RelayCommand]
        private void FormatHeading1()
        {
            var result = _formattingService.AddLinePrefix(_document, Selection, "# ");
            Selection.CopyFrom(result);
        }
        
        [RelayCommand]
        private void FormatHeading2()
        {
            var result = _formattingService.AddLinePrefix(_document, Selection, "## ");
            Selection.CopyFrom(result);
        }

        [RelayCommand]
        private void FormatHeading3()
        {
            var result = _formattingService.AddLinePrefix(_document, Selection, "### ");
            Selection.CopyFrom(result);
        }

        [RelayCommand]
        private void FormatBulletList()
        {
            var result = _formattingService.AddLinePrefix(_document, Selection, "- ");
            Selection.CopyFrom(result);
        }

        [RelayCommand]
        private void FormatNumberedList()
        {
            var result = _formattingService.AddLinePrefix(_document, Selection, "1. ");
            Selection.CopyFrom(result);
        }

        [RelayCommand]
        private void FormatCode()
        {
            var result = _formattingService.WrapSelection(_document, Selection, "`", "`");
            Selection.CopyFrom(result);
        }

        [RelayCommand]
        private void FormatCodeBlock()
        {
            // The fences sit on their own lines around the selected text or the "text"
            // placeholder.
            var result = _formattingService.WrapSelection(_document, Selection, "```\n", "\n```");
            Selection.CopyFrom(result);
        }

        [RelayCommand]
        private void FormatQuote()
        {
            var result = _formattingService.AddLinePrefix(_document, Selection, "> ");
            Selection.CopyFrom(result);
        }

        [RelayCommand]
        private void SetRawView()
        {
            IsPrettyView = false;
        }

        [RelayCommand]
        private void SetPrettyView()
        {
            IsPrettyView = true;
        }

        /// <summary>
        /// Selection must lie inside the document with End not before Start, since it goes straight
        /// to GetText without normalizing.
        /// </summary>
        public void InsertHyperlink(string url)
        {
            var selectedText = _document.GetText(Selection.Start, Selection.End - Selection.Start);
            var text = string.IsNullOrWhiteSpace(selectedText) ? "link text" : selectedText;
            
            var markdownLink = $"[{text}]({url})";
            _document.Replace(Selection.Start, Selection.End - Selection.Start, markdownLink);
            // Ends the selection after the closing bracket. With Start 10 and "abc", the link
            // "[abc](url)" gets End 15, covering "[abc]".
            Selection.End = Selection.Start + text.Length + 2;
        }

        public void InsertImage(string url)
        {
            var selectedText = _document.GetText(Selection.Start, Selection.End - Selection.Start);
            var altText = string.IsNullOrWhiteSpace(selectedText) ? "image" : selectedText;
            
            var markdownImage = $"![{altText}]({url})";
            _document.Replace(Selection.Start, Selection.End - Selection.Start, markdownImage);
            // Moves past "![" and selects just the alt text, so Start 10 with "image" becomes 12
            // to 17.
            Selection.Start = Selection.Start + 2;
            Selection.End = Selection.Start + altText.Length;
        }

        /// <summary>
        /// Exposes the shared Selection's bounds as plain integers for binding from the view.
        /// </summary>
        public int SelectionStart
        {
            get => Selection.Start;
            set => Selection.Start = value;
        }

        public int SelectionEnd
        {
            get => Selection.End;
            set => Selection.End = value;
        }
    }
}
