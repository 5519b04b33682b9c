/*
 * Avalonia user control backed by its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace TaskManager.Infrastructure.Details.Views;

public partial class TaskManagerView : UserControl
{
    public TaskManagerView()
    {
        // Loads the markup-declared controls.
        InitializeComponent();
    }
}
