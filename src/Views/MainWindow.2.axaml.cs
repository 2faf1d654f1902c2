using MarkdownEditor.ViewModels;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Highlighting.Xshd;
using System;

namespace MarkdownEditor.Views;

public partial class MainWindow : Window
{
    private void BuildLayout()
    {
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://GarnoMex/Assets/markus-logo.png")));
        Title = "Markus - A Simple Markdown Editor";
        Width = 1200;
        Height = 800;

        KeyBindings.Add(CreateKeyBinding("Cmd+O", "OpenFileCommand"));
        KeyBindings.Add(CreateKeyBinding("Cmd+S", "SaveFileCommand"));
        KeyBindings.Add(CreateKeyBinding("Cmd+Shift+S", "SaveFileAsCommand"));
        KeyBindings.Add(CreateKeyBinding("Cmd+T", "NewTabCommand"));

        var fileMenu = new NativeMenu();
        fileMenu.Items.Add(CreateMenuItem("_New Tab", "Cmd+T", "NewTabCommand"));
        fileMenu.Items.Add(CreateMenuItem("_Open...", "Cmd+O", "OpenFileCommand"));
        fileMenu.Items.Add(new NativeMenuItemSeparator());
        fileMenu.Items.Add(CreateMenuItem("_Save", "Cmd+S", "SaveFileCommand"));
        fileMenu.Items.Add(CreateMenuItem("Save _As...", "Cmd+Shift+S", "SaveFileAsCommand"));
        fileMenu.Items.Add(new NativeMenuItemSeparator());
        fileMenu.Items.Add(CreateMenuItem("Export to PDF...", "Cmd+E", "ExportToPdfCommand"));

        var editMenu = new NativeMenu();
        editMenu.Items.Add(new NativeMenuItem { Header = "Cu_t", Gesture = KeyGesture.Parse("Cmd+X") });
        editMenu.Items.Add(new NativeMenuItem { Header = "_Copy", Gesture = KeyGesture.Parse("Cmd+C") });
        editMenu.Items.Add(new NativeMenuItem { Header = "_Paste", Gesture = KeyGesture.Parse("Cmd+V") });
        editMenu.Items.Add(new NativeMenuItemSeparator());
        editMenu.Items.Add(new NativeMenuItem { Header = "Select _All", Gesture = KeyGesture.Parse("Cmd+A") });

        var viewMenu = new NativeMenu();
        viewMenu.Items.Add(new NativeMenuItem { Header = "Toggle Raw/Pretty", Gesture = KeyGesture.Parse("Cmd+E") });

        var menu = new NativeMenu();
        menu.Items.Add(new NativeMenuItem { Header = "_File", Menu = fileMenu });
        menu.Items.Add(new NativeMenuItem { Header = "_Edit", Menu = editMenu });
        menu.Items.Add(new NativeMenuItem { Header = "_View", Menu = viewMenu });
        NativeMenu.SetMenu(this, menu);

        var dockPanel = new DockPanel();
        // Tracks the theme brush exposed by the window's view model.
        dockPanel.Bind(Panel.BackgroundProperty, new Binding("BackgroundBrush"));
        Content = dockPanel;

        var tabControl = new TabControl
        {
            Name = "MainTabControl",
            Margin = new Thickness(0)
        };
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
                new Setter(TemplatedControl.ForegroundProperty, CreateWindowViewModelBinding("ForegroundBrush")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(8, 4, 8, 4)),
                new Setter(MarginProperty, new Thickness(0)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(4)),
                new Setter(TemplatedControl.FontSizeProperty, 13d)
            }
        });

        tabControl.Styles.Add(new Style(x => x.OfType<TabItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.FontSizeProperty, 13d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(10, 4, 10, 4)),
                new Setter(MinHeightProperty, 30d),
                new Setter(TemplatedControl.ForegroundProperty, CreateWindowViewModelBinding("ForegroundBrush"))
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

    private KeyBinding CreateKeyBinding(string gesture, string commandPath)
    {
        var keyBinding = new KeyBinding { Gesture = KeyGesture.Parse(gesture) };
        keyBinding.Bind(KeyBinding.CommandProperty, CreateViewModelBinding(commandPath));
        return keyBinding;
    }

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
