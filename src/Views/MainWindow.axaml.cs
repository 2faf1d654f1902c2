/*
 * Code-behind for the main window. Once the window opens, it gives the view model the window's
 * storage provider. It also copies the visible text editor's selection into the selected tab's
 * view model, so toolbar actions and the hyperlink and image inserts act on the range the user had
 * selected. A window-level pointer handler records the selection when a button with the
 * "toolbar-btn" class is pressed. The insert handlers record it again, show a URL dialog and then
 * call into the tab view model. Every editor lookup takes the first visible TextEditor in the
 * visual tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Avalonia.Input;
using Avalonia.Interactivity;
using MarkdownEditor.ViewModels;
using AvaloniaEdit;
using System.Linq;

namespace MarkdownEditor.Views
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The handled-events flag lets the window still see presses that the button has
            // already marked handled.
            AddHandler(PointerPressedEvent, OnButtonPointerPressed, RoutingStrategies.Bubble, handledEventsToo: true);
        }

        protected override void OnOpened(System.EventArgs e)
        {
            base.OnOpened(e);
            if (DataContext is MainWindowViewModel vm)
            {
                // This runs only if DataContext already holds the view model when the window
                // opens.
                vm.StorageProvider = StorageProvider;
            }
        }

        private void OnButtonPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            Button? button = null;
            if (e.Source is Control source)
            {
                // Walks up from the pressed element, such as the text inside a button, to the
                // nearest enclosing Button.
                button = source.GetVisualAncestors().OfType<Button>().FirstOrDefault();
            }

            if (button != null && button.Classes.Contains("toolbar-btn"))
            {
                if (DataContext is MainWindowViewModel vm && vm.SelectedTab != null)
                {
                    var editor = this.GetVisualDescendants().OfType<TextEditor>().FirstOrDefault(te => te.IsVisible);
                    if (editor != null)
                    {
                        vm.SelectedTab.SelectionStart = editor.SelectionStart;
                        // Selection is stored as a start and end: start 4 with length 3 gives end
                        // 7, and an empty selection gives start equal to end.
                        vm.SelectedTab.SelectionEnd = editor.SelectionStart + editor.SelectionLength;
                    }
                }
            }
        }

        private async void OnInsertHyperlink(object? sender, RoutedEventArgs e)
        {
            // The button's Tag must carry the tab to insert into.
            if (sender is Button btn && btn.Tag is MarkdownTabViewModel tabViewModel)
            {
                // The range is recorded before the modal dialog opens.
                CaptureSelection();
                var dialog = new UrlInputDialog("Insert Hyperlink", "Enter the URL for the link:");
                await dialog.ShowDialog<bool>(this);
                
                // A cancelled dialog or a blank URL inserts nothing.
                if (dialog.IsConfirmed && !string.IsNullOrWhiteSpace(dialog.Url))
                {
                    tabViewModel.InsertHyperlink(dialog.Url);
                }
            }
        }

        private async void OnInsertImage(object? sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is MarkdownTabViewModel tabViewModel)
            {
                CaptureSelection();
                var dialog = new UrlInputDialog("Insert Image", "Enter the URL for the image:");
                await dialog.ShowDialog<bool>(this);
                
                if (dialog.IsConfirmed && !string.IsNullOrWhiteSpace(dialog.Url))
                {
                    tabViewModel.InsertImage(dialog.Url);
                }
            }
        }

        /// <summary>
        /// The editor's own commands act only while its text area has the focus, which the menu took.
        /// </summary>
        private void WithVisibleEditor(System.Action<TextEditor> action)
        {
            var editor = this.GetVisualDescendants().OfType<TextEditor>().FirstOrDefault(te => te.IsVisible);
            if (editor != null)
            {
                editor.TextArea.Focus();
                action(editor);
            }
        }

        private void ToggleRawPretty()
        {
            // Matches only when a tab is selected, then runs the command for the opposite view.
            if (DataContext is MainWindowViewModel { SelectedTab: { } tab })
            {
                (tab.IsPrettyView ? tab.SetRawViewCommand : tab.SetPrettyViewCommand).Execute(null);
            }
        }

        private void CaptureSelection()
        {
            if (DataContext is MainWindowViewModel vm && vm.SelectedTab != null)
            {
                // Same lookup and start/end arithmetic as the toolbar pointer handler.
                var editor = this.GetVisualDescendants().OfType<TextEditor>().FirstOrDefault(te => te.IsVisible);
                if (editor != null)
                {
                    vm.SelectedTab.SelectionStart = editor.SelectionStart;
                    vm.SelectedTab.SelectionEnd = editor.SelectionStart + editor.SelectionLength;
                }
            }
        }
    }
}
