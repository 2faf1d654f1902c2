/*
 * Renders a Markdig list block as a vertical stack of rows, each row a marker docked to the left
 * of the item's rendered content. Each item's child blocks go back through the coordinator, so
 * paragraphs, nested lists and quotes inside an item use the same renderers, and every nested list
 * adds its own 20-unit left indent.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Markdig.Syntax;

namespace MarkdownEditor.Views.Renderers
{
    /// <summary>
    /// Renders Markdown lists (ordered and unordered) to Avalonia controls
    /// </summary>
    public class ListRenderer : IMarkdownBlockRenderer
    {
        private readonly MarkdownRendererCoordinator _coordinator;

        public ListRenderer(MarkdownRendererCoordinator coordinator)
        {
            _coordinator = coordinator;
        }

        public bool CanRender(Block block)
        {
            return block is ListBlock;
        }

        public Avalonia.Controls.Control? Render(Block block)
        {
            if (block is not ListBlock listBlock)
                return null;

            var container = new StackPanel
            {
                Margin = new Avalonia.Thickness(20, 5, 0, 5)
            };

            // Numbering starts at 1 for each list and advances only for ListItemBlock children, so
            // the third item shows "3. ".
            int itemNumber = 1;

            foreach (var item in listBlock)
            {
                if (item is ListItemBlock listItem)
                {
                    var itemContainer = new StackPanel();

                    foreach (var itemBlock in listItem)
                    {
                        var control = _coordinator.RenderBlock(itemBlock);
                        if (control != null)
                        {
                            itemContainer.Children.Add(control);
                        }
                    }

                    var prefix = listBlock.IsOrdered ? $"{itemNumber}. " : "• ";

                    // Added last, itemContainer fills the width the DockPanel leaves after the
                    // marker, and the marker's Top alignment keeps it at the top of a multi-line
                    // or multi-block item rather than centred.
                    var row = new DockPanel();
                    row.Children.Add(new TextBlock
                    {
                        Text = prefix,
                        [DockPanel.DockProperty] = Dock.Left,
                        VerticalAlignment = VerticalAlignment.Top,
                        Margin = new Avalonia.Thickness(0, 0, 5, 0)
                    });
                    row.Children.Add(itemContainer);

                    container.Children.Add(row);

                    itemNumber++;
                }
            }

            return container;
        }
    }
}
