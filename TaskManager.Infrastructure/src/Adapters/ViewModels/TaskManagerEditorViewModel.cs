/*
 * Defines the view models for the task tree: task nodes with a priority, a call type and
 * program-link children, shown through a three-column hierarchical grid source. The editor view
 * model wraps the given nodes in an observable collection and binds the grid source to that
 * instance, so changes made to that collection appear in the grid.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using FunctionalProgramming;
using TaskManager.Application.BoundaryObjects;
using TaskManager.Infrastructure.Adapters.Converters;
using TaskManager.Infrastructure.Properties;

namespace TaskManager.Infrastructure.Adapters.ViewModels;

public class TaskManagerEditorViewModel
{
    /// <summary>
    /// Resource key looked up for the name cell template.
    /// </summary>
    private const string TreeNodeNameResourceKey = "TreeNodeName";

    public TaskManagerEditorViewModel(IEnumerable<TreeNodeViewModel> tasks)
    {
        Tasks = new ObservableCollection<TreeNodeViewModel>(tasks);

        TreeDataGridSource = new HierarchicalTreeDataGridSource<TreeNodeViewModel>(Tasks)
        {
            Columns =
            {
                new HierarchicalExpanderColumn<TreeNodeViewModel>(
                    new TemplateColumn<TreeNodeViewModel>(
                        header: Resources.GridHeaderTask,
                        cellTemplateResourceKey: TreeNodeNameResourceKey,
                        width: GridLength.Parse("*")),
                    x => x is TaskNodeViewModel t ? t.Children : []
                ),
                new TextColumn<TreeNodeViewModel, string>(
                    Resources.GridHeaderCallType,
                    x => x is TaskNodeViewModel ? ((TaskNodeViewModel)x).CallType : string.Empty,
                    new GridLength(1, GridUnitType.Star)
                ),
                new TextColumn<TreeNodeViewModel, string>(
                    Resources.GridHeaderPriority,
                    x => x is TaskNodeViewModel ? ((TaskNodeViewModel)x).Priority : string.Empty,
                    new GridLength(1, GridUnitType.Star)
                )
            }
        };
    }

    public HierarchicalTreeDataGridSource<TreeNodeViewModel> TreeDataGridSource { get; }
    
    public ObservableCollection<TreeNodeViewModel> Tasks { get; set; }
}

public abstract class TreeNodeViewModel(string name, Option<string> errorMessage)
    : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
{
    /// <summary>
    /// A missing error message is stored as an empty string, not null.
    /// </summary>
    private string? _errorMessage = errorMessage.GetOrElse(string.Empty);
    private string _name = name;

    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    internal string? ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }
}

internal sealed class TaskNodeViewModel(string name, Option<string> errorMessage) : TreeNodeViewModel(name, errorMessage)
{
    private string _priority = string.Empty;

    public required Guid TaskUId { get; init; }

    public required string CallType { get; init; }

    public required string Priority
    {
        get => _priority;
        set
        {
            SetProperty(ref _priority, value);
            // SetProperty already raises the change when the value differs; this call raises
            // PropertyChanged for Priority once more, including when the value was unchanged.
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Child program links, shown under the task by the grid's expander column.
    /// </summary>
    public required ObservableCollection<ProgramLinkNodeViewModel> Children { get; init; }
}
