/*
 * Shared base giving view models ObservableObject property change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace MarkdownEditor.ViewModels
{
    public abstract class ViewModelBase : ObservableObject
    {
    }
}
