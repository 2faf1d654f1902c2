/*
 * Lays out a Markdig table as a Grid with one equal-width star column per column definition and
 * one auto-height row per table row. Each cell's blocks are rendered through the coordinator, so
 * cell text passes through the paragraph and inline renderers, and each cell is wrapped in its own
 * Border placed at its row and column. The finished grid is framed by an outer border that also
 * gives the table its vertical spacing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Markdig.Extensions.Tables;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using Avalonia.Media;

namespace MarkdownEditor.Views.Renderers
{
    /// <summary>
    /// Renders Markdown tables to Avalonia grid containers
    /// </summary>
    public class TableRenderer : IMarkdownBlockRenderer
    {
        private readonly MarkdownRendererCoordinator _coordinator;
        private readonly bool _isDarkMode;
        private readonly double _fontScale;

        public TableRenderer(MarkdownRendererCoordinator coordinator, bool isDarkMode = true, double fontScale = 1.0)
        {
            _coordinator = coordinator;
            _isDarkMode = isDarkMode;
            _fontScale = fontScale;
        }

        public bool CanRender(Block block)
        {
            return block is Table;
        }

        public Avalonia.Controls.Control? Render(Block block)
        {
            if (block is not Table table)
                return null;

            var grid = new Grid
            {
                Margin = new Thickness(0)
            };

            // Add column definitions
            if (table.ColumnDefinitions != null)
            {
                foreach (var colDef in table.ColumnDefinitions)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Star
                    });
                }
            }

            // rowIndex counts only TableRow children and serves both as the grid row and as the
            // header test; colIndex restarts at 0 for each row and advances only for TableCell
            // children.
            int rowIndex = 0;
            foreach (var tableChild in table)
            {
                if (tableChild is TableRow row)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    var colIndex = 0;

                    foreach (var rowChild in row)
                    {
                        if (rowChild is TableCell cell)
                        {
                            var cellContainer = new StackPanel();

                            foreach (var cellBlock in cell)
                            {
                                var control = _coordinator.RenderBlock(cellBlock);
                                if (control != null)
                                {
                                    cellContainer.Children.Add(control);
                                }
                            }

                            // The first row gets the theme's shaded background purely by position,
                            // and every later row is transparent. Each cell draws its own 1-unit
                            // border, so a line between adjacent cells comes from two touching
                            // borders.
                            var border = new Border
                            {
                                BorderBrush = new SolidColorBrush(Color.Parse(_isDarkMode ? "#555555" : "#CCCCCC")),
                                BorderThickness = new Thickness(1),
                                Padding = new Thickness(8, 4),
                                Background = rowIndex == 0 ? new SolidColorBrush(Color.Parse(_isDarkMode ? "#2D2D2D" : "#F0F0F0")) : Brushes.Transparent,
                                Child = cellContainer
                            };

                            Grid.SetRow(border, rowIndex);
                            Grid.SetColumn(border, colIndex);

                            grid.Children.Add(border);

                            colIndex++;
                        }
                    }
                    rowIndex++;
                }
            }

            // Frames the whole grid with the same theme border colour and adds the 5-unit vertical
            // margin used by the other block renderers.
            var wrapperBorder = new Border
            {
                BorderBrush = new SolidColorBrush(Color.Parse(_isDarkMode ? "#555555" : "#CCCCCC")),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 5, 0, 5),
                Child = grid
            };

            return wrapperBorder;
        }
    }
}
