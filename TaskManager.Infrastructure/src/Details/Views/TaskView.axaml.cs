/*
 * Avalonia user control with no logic of its own beyond initializing its markup-defined content.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace TaskManager.Infrastructure.Details.Views
{
    public partial class TaskView : UserControl
    {
        public TaskView()
        {
            InitializeComponent();
        }
    }
}
