/*
 * View model for one program linked to a task, holding its name, execution order, error text and
 * icon. Error fields default to empty strings, and SetError and RemoveError update both through
 * SetProperty so bound views refresh.
 */
using System.Collections.Generic;
using Avalonia.Media;

namespace TaskManager.Infrastructure.Adapters.ViewModels;

public sealed class ProgramViewModel(string name, int order, IImage? image, string? errorMessage = null, string? errorTitle = null) : ModifiableViewModel
{
    private string? _errorTitle = errorTitle ?? string.Empty;
    private string? _errorMessage = errorMessage ?? string.Empty;
    private IImage? _image = image;

    public string Name { get; set; } = name;

    public int Order { get; set; } = order;

    internal string? ErrorTitle
    {
        get => _errorTitle;
        set => SetProperty(ref _errorTitle, value);
    }
    
    internal string? ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }
    
    internal IImage? Image
    {
        get => _image;
        set => SetProperty(ref _image, value);
    }
    
    public void SetError(string errorMessage, string errorTitle)
    {
        ErrorMessage = errorMessage;
        ErrorTitle   = errorTitle;
    }
    
    public void RemoveError()
    {
        ErrorMessage = string.Empty;
        ErrorTitle   = string.Empty;
    }

    /// <summary>
    /// Only name and order feed the hash, so setting errors or images never marks the task as
    /// modified, while adding, removing or reordering links does.
    /// </summary>
    public override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Name;
        yield return Order;
    }
}
