/*
 * Builds the whole main window in code: its icon and size, keyboard shortcuts, a native menu, a
 * theme binding, an error line, and a tab control with a hand-built template, tab headers and tab
 * bodies. Controls at window level bind to the window's view model through the inherited
 * DataContext. Controls inside tab templates get the tab's view model, so they walk up to the
 * Window to reach window-wide brushes, sizes and commands. Key bindings and native menu items sit
 * outside the visual tree, so they bind through the window's DataContext explicitly. Each tab body
 * holds a formatting toolbar, a raw text editor and a rendered viewer, and IsPrettyView decides
 * which of the two is visible.
 */
using MarkdownEditor.ViewModels;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using AvaloniaEdit;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Highlighting.Xshd;
using CommunityToolkit.Mvvm.Input;
using System;

namespace MarkdownEditor.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Everything is built in code, so this one call is the whole layout setup; the name registered
    /// at its end exists only after it has run.
    /// </summary>
    private void InitializeComponent() => BuildLayout();

    private void BuildLayout()
    {
        // The icon is read from an embedded application resource through the avares URI scheme.
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://GarnoMex/Assets/markus-logo.png")));
        Title = "Markus - A Simple Markdown Editor";
        Width = 1200;
        Height = 800;

        // These four shortcuts find their commands by path on the window's view model. They start
        // working once a DataContext with those command properties is set, and they follow any
        // later replacement.
        KeyBindings.Add(CreateKeyBinding("Cmd+O", "OpenFileCommand"));
        KeyBindings.Add(CreateKeyBinding("Cmd+S", "SaveFileCommand"));
        KeyBindings.Add(CreateKeyBinding("Cmd+Shift+S", "SaveFileAsCommand"));
        KeyBindings.Add(CreateKeyBinding("Cmd+T", "AddNewTabCommand"));
        // Raw/pretty toggling is a window method wrapped in a RelayCommand rather than a view
        // model command, so it needs no binding; the View menu reuses the same gesture and method.
        KeyBindings.Add(new KeyBinding { Gesture = KeyGesture.Parse("Cmd+P"), Command = new RelayCommand(ToggleRawPretty) });

        var fileMenu = new NativeMenu();
        fileMenu.Items.Add(CreateMenuItem("_New Tab", "Cmd+T", "AddNewTabCommand"));
        fileMenu.Items.Add(CreateMenuItem("_Open...", "Cmd+O", "OpenFileCommand"));
        fileMenu.Items.Add(new NativeMenuItemSeparator());
        fileMenu.Items.Add(CreateMenuItem("_Save", "Cmd+S", "SaveFileCommand"));
        fileMenu.Items.Add(CreateMenuItem("Save _As...", "Cmd+Shift+S", "SaveFileAsCommand"));
        fileMenu.Items.Add(new NativeMenuItemSeparator());
        fileMenu.Items.Add(CreateMenuItem("Export to PDF...", "Cmd+E", "ExportToPdfCommand"));

        var editMenu = new NativeMenu();
        // Clipboard and selection items act on the editor control, not the view model; each passes
        // WithVisibleEditor a lambda that takes the TextEditor and calls one of its methods.
        editMenu.Items.Add(new NativeMenuItem { Header = "Cu_t", Gesture = KeyGesture.Parse("Cmd+X"), Command = new RelayCommand(() => WithVisibleEditor(editor => editor.Cut())) });
        editMenu.Items.Add(new NativeMenuItem { Header = "_Copy", Gesture = KeyGesture.Parse("Cmd+C"), Command = new RelayCommand(() => WithVisibleEditor(editor => editor.Copy())) });
        editMenu.Items.Add(new NativeMenuItem { Header = "_Paste", Gesture = KeyGesture.Parse("Cmd+V"), Command = new RelayCommand(() => WithVisibleEditor(editor => editor.Paste())) });
        editMenu.Items.Add(new NativeMenuItemSeparator());
        editMenu.Items.Add(new NativeMenuItem { Header = "Select _All", Gesture = KeyGesture.Parse("Cmd+A"), Command = new RelayCommand(() => WithVisibleEditor(editor => editor.SelectAll())) });

        var viewMenu = new NativeMenu();
        viewMenu.Items.Add(new NativeMenuItem { Header = "Toggle Raw/Pretty", Gesture = KeyGesture.Parse("Cmd+P"), Command = new RelayCommand(ToggleRawPretty) });

        // The top-level menu only groups the three submenus, and SetMenu attaches it to this
        // window.
        var menu = new NativeMenu();
        menu.Items.Add(new NativeMenuItem { Header = "_File", Menu = fileMenu });
        menu.Items.Add(new NativeMenuItem { Header = "_Edit", Menu = editMenu });
        menu.Items.Add(new NativeMenuItem { Header = "_View", Menu = viewMenu });
        NativeMenu.SetMenu(this, menu);

        // Fluent's own colours (menus, the selected tab, pressed and hovered buttons) follow the theme too.
        this.Bind(RequestedThemeVariantProperty, new Binding("IsDarkMode")
        {
            Converter = new FuncValueConverter<bool, ThemeVariant>(isDark => isDark ? ThemeVariant.Dark : ThemeVariant.Light)
        });

        // DockPanel lays out children in insertion order: the menu bar docks top and the error
        // line docks bottom. The tab control, added last, fills the space that is left because
        // LastChildFill is on by default.
        var dockPanel = new DockPanel();
        // Tracks the theme brush exposed by the window's view model.
        dockPanel.Bind(Panel.BackgroundProperty, new Binding("BackgroundColor"));
        Content = dockPanel;

        // The NativeMenu above shows only where the system has a global menu; elsewhere this bar shows it.
        var menuBar = new Border { Child = new NativeMenuBar(), [DockPanel.DockProperty] = Dock.Top };
        menuBar.Bind(Border.BackgroundProperty, new Binding("SecondaryBackgroundColor"));
        dockPanel.Children.Add(menuBar);

        // Tells of a failed save or export, which would otherwise pass unseen.
        var errorText = new TextBlock { Foreground = new SolidColorBrush(Color.Parse("#FF6B6B")), Padding = new Thickness(10, 4), [DockPanel.DockProperty] = Dock.Bottom };
        // Text and visibility read the same ErrorMessage path: a null message hides the line and
        // any non-null one shows it.
        errorText.Bind(TextBlock.TextProperty, new Binding("ErrorMessage"));
        errorText.Bind(IsVisibleProperty, new Binding("ErrorMessage") { Converter = ObjectConverters.IsNotNull });
        dockPanel.Children.Add(errorText);

        var tabControl = new TabControl
        {
            Name = "MainTabControl",
            Margin = new Thickness(0)
        };
        // Both paths resolve on the window's view model, the inherited DataContext. SelectedItem
        // binds two-way by default, so clicking a tab writes SelectedTab back, and setting
        // SelectedTab in code selects that tab.
        tabControl.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tabs"));
        tabControl.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("SelectedTab"));

        // Runs when a Button gains the "active" class. The TextBlock named SparkleEmoji fades from
        // opacity 0 to 1 over 330 ms. FillMode.Forward keeps it at 1 after the animation ends
        // rather than reverting.
        var sparkleStyle = new Style(x => x.OfType<Button>().Class("active").Descendant().OfType<TextBlock>().Name("SparkleEmoji"));
        sparkleStyle.Animations.Add(new Animation
        {
            Duration = TimeSpan.FromMilliseconds(330),
            FillMode = FillMode.Forward,
            Children =
            {
                new KeyFrame { Cue = new Cue(0d), Setters = { new Setter(Visual.OpacityProperty, 0d) } },
                new KeyFrame { Cue = new Cue(1d), Setters = { new Setter(Visual.OpacityProperty, 1d) } }
            }
        });
        tabControl.Styles.Add(sparkleStyle);

        // Kept in the tab control's styles, so only buttons under it are affected.
        tabControl.Styles.Add(new Style(x => x.OfType<Button>().Class("toolbar-btn"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.ForegroundProperty, CreateWindowViewModelBinding("ForegroundColor")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(8, 4, 8, 4)),
                new Setter(MarginProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(4)),
                new Setter(TemplatedControl.FontSizeProperty, 13d)
            }
        });

        // Matches only buttons that carry both classes. It is added after the base toolbar style,
        // so an active button gets this background instead of the transparent one; the Raw and
        // Pretty buttons switch the class from IsPrettyView.
        tabControl.Styles.Add(new Style(x => x.OfType<Button>().Class("toolbar-btn").Class("active"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, CreateWindowViewModelBinding("ActiveBackgroundColor")) }
        });

        // Tab headers take 13-point text and the window's foreground. The binding goes through the
        // Window because each TabItem's DataContext is its tab's view model.
        tabControl.Styles.Add(new Style(x => x.OfType<TabItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.FontSizeProperty, 13d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(10, 4, 10, 4)),
                new Setter(MinHeightProperty, 30d),
                new Setter(TemplatedControl.ForegroundProperty, CreateWindowViewModelBinding("ForegroundColor"))
            }
        });

        // Styles in tabControl.Styles also match tabControl itself, so this swaps in its template.
        // Any TabControl nested inside it gets the same template.
        tabControl.Styles.Add(new Style(x => x.OfType<TabControl>())
        {
            Setters =
            {
                new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate<TabControl>((control, scope) => BuildTabControlTemplate(control, scope)))
            }
        });

        // The typed templates match only MarkdownTabViewModel items: the header builder fills each
        // tab strip entry, and the content builder fills the selected tab's body.
        tabControl.ItemTemplate = new FuncDataTemplate<MarkdownTabViewModel>((tab, scope) => BuildTabHeader(tab, scope));
        tabControl.ContentTemplate = new FuncDataTemplate<MarkdownTabViewModel>((tab, scope) => BuildTabContent(tab, scope));

        dockPanel.Children.Add(tabControl);

        // Setting Name alone does not register the control when it is built in code. Registering
        // it here lets lookups by "MainTabControl" find it. Complete() seals the scope against
        // later registrations.
        var nameScope = new NameScope();
        nameScope.Register("MainTabControl", tabControl);
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// The tab strip on top, on the secondary background, and the selected tab's content below it.
    /// </summary>
    private Control BuildTabControlTemplate(TabControl control, INameScope scope)
    {
        // PART_ItemsPresenter and PART_SelectedContentHost are the template part names TabControl
        // looks for. Reusing control.ItemsPanel keeps whatever panel the control is set up with
        // for the header strip.
        var itemsPresenter = new ItemsPresenter { Name = "PART_ItemsPresenter", ItemsPanel = control.ItemsPanel };
        var tabStrip = new Border
        {
            Child = itemsPresenter,
            BorderThickness = new Thickness(0, 0, 0, 1),
            [DockPanel.DockProperty] = Dock.Top
        };
        // These bindings name no source, so they resolve against the templated control's
        // DataContext, which is the window view model and not a tab's.
        tabStrip.Bind(Border.BackgroundProperty, new Binding("SecondaryBackgroundColor"));
        tabStrip.Bind(Border.BorderBrushProperty, new Binding("BorderColor"));

        var contentPresenter = new ContentPresenter { Name = "PART_SelectedContentHost" };
        // Source = control binds to the TabControl itself. SelectedContent is the selected tab
        // item, and SelectedContentTemplate comes from the ContentTemplate set in BuildLayout, so
        // BuildTabContent builds the body.
        contentPresenter.Bind(ContentPresenter.ContentProperty, new Binding(nameof(TabControl.SelectedContent)) { Source = control });
        contentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new Binding(nameof(TabControl.SelectedContentTemplate)) { Source = control });

        // Registering both names in the template scope lets the TabControl find these parts by
        // name once the template is applied.
        scope.Register(itemsPresenter.Name, itemsPresenter);
        scope.Register(contentPresenter.Name, contentPresenter);
        // The strip docks top, and the content presenter, as the last child, fills the rest.
        return new DockPanel { Children = { tabStrip, contentPresenter } };
    }

    /// <summary>
    /// Built once for each tab; its DataContext is that tab's view model, so DisplayTitle is read
    /// from the tab itself.
    /// </summary>
    private Control BuildTabHeader(MarkdownTabViewModel tab, INameScope scope)
    {
        var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        title.Bind(TextBlock.TextProperty, new Binding(nameof(MarkdownTabViewModel.DisplayTitle)));

        // CommandParameter holds this tab instance, so the shared CloseTabCommand receives the tab
        // whose header was clicked.
        var closeButton = new Button
        {
            Content = "✕",
            CommandParameter = tab,
            Background = Brushes.Transparent,
            Padding = new Thickness(4, 0),
            FontSize = 11
        };
        // The command lives on the window view model, so the path walks up to the Window instead
        // of using the tab's DataContext.
        closeButton.Bind(Button.CommandProperty, CreateWindowViewModelBinding("CloseTabCommand"));
        closeButton.Bind(TemplatedControl.ForegroundProperty, CreateWindowViewModelBinding("ForegroundColor"));

        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { title, closeButton } };
    }

    /// <summary>
    /// The toolbar above the raw editor and the pretty view; only the one for the tab's view is visible.
    /// </summary>
    private Control BuildTabContent(MarkdownTabViewModel tab, INameScope scope)
    {
        // Plain Binding paths here resolve against this tab's view model, so each formatting
        // command acts on the tab that owns the toolbar.
        var toolbar = new WrapPanel();
        toolbar.Children.Add(CreateToolbarButton("Bold", new Binding("FormatBoldCommand")));
        toolbar.Children.Add(CreateToolbarButton("Italic", new Binding("FormatItalicCommand")));
        toolbar.Children.Add(CreateToolbarButton("H1", new Binding("FormatHeading1Command")));
        toolbar.Children.Add(CreateToolbarButton("H2", new Binding("FormatHeading2Command")));
        toolbar.Children.Add(CreateToolbarButton("H3", new Binding("FormatHeading3Command")));
        toolbar.Children.Add(CreateToolbarButton("• List", new Binding("FormatBulletListCommand")));
        toolbar.Children.Add(CreateToolbarButton("1. List", new Binding("FormatNumberedListCommand")));
        toolbar.Children.Add(CreateToolbarButton("Code", new Binding("FormatCodeCommand")));
        toolbar.Children.Add(CreateToolbarButton("Code Block", new Binding("FormatCodeBlockCommand")));
        toolbar.Children.Add(CreateToolbarButton("Quote", new Binding("FormatQuoteCommand")));

        // Link and Image have no bound command; their Click handlers do the work, and Tag holds
        // the tab this toolbar was built for.
        var linkButton = CreateToolbarButton("Link", null);
        linkButton.Tag = tab;
        linkButton.Click += OnInsertHyperlink;
        toolbar.Children.Add(linkButton);
        var imageButton = CreateToolbarButton("Image", null);
        imageButton.Tag = tab;
        imageButton.Click += OnInsertImage;
        toolbar.Children.Add(imageButton);

        var rawButton = CreateToolbarButton("Raw", new Binding("SetRawViewCommand"));
        // The leading ! negates the bound bool, so Raw carries the active class exactly when
        // Pretty does not, and the two buttons never hold it together.
        rawButton.BindClass("active", new Binding("!IsPrettyView"), null!);
        toolbar.Children.Add(rawButton);
        // The second TextBlock is named SparkleEmoji so the animated style in BuildLayout can
        // target it; each time this button gains the active class, its fade-in runs again.
        var prettyButton = CreateToolbarButton(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Children = { new TextBlock { Text = "Pretty" }, new TextBlock { Name = "SparkleEmoji", Text = "✨" } }
        }, new Binding("SetPrettyViewCommand"));
        prettyButton.BindClass("active", new Binding("IsPrettyView"), null!);
        toolbar.Children.Add(prettyButton);

        // Theme and text-size commands bind through the Window because they live on the window
        // view model, and every tab reads its colours and sizes from there.
        toolbar.Children.Add(CreateToolbarButton("Theme", CreateWindowViewModelBinding("ToggleThemeCommand")));
        toolbar.Children.Add(CreateToolbarButton("Small", CreateWindowViewModelBinding("SetTextSizeSmallCommand")));
        toolbar.Children.Add(CreateToolbarButton("Medium", CreateWindowViewModelBinding("SetTextSizeMediumCommand")));
        toolbar.Children.Add(CreateToolbarButton("Large", CreateWindowViewModelBinding("SetTextSizeLargeCommand")));

        var toolbarBorder = new Border
        {
            Child = toolbar,
            Padding = new Thickness(4),
            BorderThickness = new Thickness(0, 0, 0, 1),
            [DockPanel.DockProperty] = Dock.Top
        };
        toolbarBorder.Bind(Border.BackgroundProperty, CreateWindowViewModelBinding("TertiaryBackgroundColor"));
        toolbarBorder.Bind(Border.BorderBrushProperty, CreateWindowViewModelBinding("BorderColor"));

        // The FontFamily string lists fallbacks in order, and the first installed font is used.
        // The highlighting definition is looked up by its registered name.
        var editor = new TextEditor
        {
            ShowLineNumbers = true,
            WordWrap = true,
            Padding = new Thickness(10),
            FontFamily = new FontFamily("Consolas,Menlo,DejaVu Sans Mono,monospace"),
            SyntaxHighlighting = HighlightingManager.Instance.GetDefinition("MarkDown")
        };
        // The editor and the viewer bind IsVisible to opposite values of IsPrettyView, so exactly
        // one of them shows at a time.
        editor.Bind(TextEditorHelper.DocumentProperty, new Binding(nameof(MarkdownTabViewModel.Document)));
        editor.Bind(IsVisibleProperty, new Binding("!IsPrettyView"));
        // The editor's font size and colours come from the window view model. It uses
        // EditorFontSize while the viewer uses ContentFontSize, so the two views can be sized
        // separately.
        editor.Bind(TemplatedControl.FontSizeProperty, CreateWindowViewModelBinding("EditorFontSize"));
        editor.Bind(TextEditor.LineNumbersForegroundProperty, CreateWindowViewModelBinding("LineNumberColor"));
        editor.Bind(TemplatedControl.BackgroundProperty, CreateWindowViewModelBinding("BackgroundColor"));
        editor.Bind(TemplatedControl.ForegroundProperty, CreateWindowViewModelBinding("ForegroundColor"));

        var viewer = new MarkdownViewer();
        // The viewer renders SafeMarkdownContent rather than the editor's Document, so the
        // rendered text comes from a separate tab property.
        viewer.Bind(MarkdownViewer.MarkdownProperty, new Binding(nameof(MarkdownTabViewModel.SafeMarkdownContent)));
        viewer.Bind(IsVisibleProperty, new Binding(nameof(MarkdownTabViewModel.IsPrettyView)));
        viewer.Bind(TemplatedControl.BackgroundProperty, CreateWindowViewModelBinding("BackgroundColor"));
        viewer.Bind(TemplatedControl.ForegroundProperty, CreateWindowViewModelBinding("ForegroundColor"));
        viewer.Bind(TemplatedControl.FontSizeProperty, CreateWindowViewModelBinding("ContentFontSize"));

        // The toolbar border docks top, and the editor and viewer follow below it.
        return new DockPanel { Children = { toolbarBorder, editor, viewer } };
    }

    /// <summary>
    /// Every toolbar button gets the toolbar-btn class, which picks up the tab control's styles.
    /// With a null command nothing is bound, and the caller handles Click.
    /// </summary>
    private static Button CreateToolbarButton(object content, Binding? command)
    {
        var button = new Button { Content = content };
        button.Classes.Add("toolbar-btn");
        if (command != null)
        {
            button.Bind(Button.CommandProperty, command);
        }
        return button;
    }

    /// <summary>
    /// Parses the gesture text and binds the command by path through the window's DataContext.
    /// </summary>
    private KeyBinding CreateKeyBinding(string gesture, string commandPath)
    {
        var keyBinding = new KeyBinding { Gesture = KeyGesture.Parse(gesture) };
        keyBinding.Bind(KeyBinding.CommandProperty, CreateViewModelBinding(commandPath));
        return keyBinding;
    }

    /// <summary>
    /// The command binding uses the same window-DataContext path as the key bindings, so menu and
    /// shortcut reach the same view model command.
    /// </summary>
    private NativeMenuItem CreateMenuItem(string header, string gesture, string commandPath)
    {
        var item = new NativeMenuItem { Header = header };
        item.Bind(NativeMenuItem.CommandProperty, CreateViewModelBinding(commandPath));
        item.Gesture = KeyGesture.Parse(gesture);
        return item;
    }

    /// <summary>
    /// Binding from the window itself follows later DataContext changes. KeyBinding and
    /// NativeMenuItem sit outside the visual tree and inherit no DataContext, so they need this
    /// form.
    /// </summary>
    private Binding CreateViewModelBinding(string path) =>
        new Binding("DataContext." + path) { Source = this };

    /// <summary>
    /// These setters apply to controls inside tab templates, whose DataContext is the tab's view
    /// model. Walking up to the Window reads the brush from the window's view model instead.
    /// </summary>
    private static Binding CreateWindowViewModelBinding(string path) =>
        new Binding("DataContext." + path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        };
}
