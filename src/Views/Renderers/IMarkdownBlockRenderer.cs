/*
 * Lets a renderer report whether it handles a Markdig block, and build its control.
 */
using Avalonia.Controls;
using Markdig.Syntax;

namespace MarkdownEditor.Views.Renderers;

public interface IMarkdownBlockRenderer
{
    bool CanRender(Block block);
    Control? Render(Block block);
}
