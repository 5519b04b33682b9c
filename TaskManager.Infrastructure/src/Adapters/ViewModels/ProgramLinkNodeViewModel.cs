/*
 * Tree node for a program link that holds its execution order, an error title and an image. Absent
 * Option values are stored as empty strings, and SetError writes the title here and the message
 * through the base node's ErrorMessage.
 */
using Avalonia.Media;
using FunctionalProgramming;

namespace TaskManager.Infrastructure.Adapters.ViewModels;

internal sealed class ProgramLinkNodeViewModel : TreeNodeViewModel
{
    private string? _errorTitle;
    private IImage? _image;

    internal string? ErrorTitle
    {
        get => _errorTitle;
        set => SetProperty(ref _errorTitle, value);
    }
    
    /// <summary>
    /// Unlike the other properties, Order raises no change notification when set.
    /// </summary>
    public int Order { get; set; }

    internal IImage? Image
    {
        get => _image;
        set => SetProperty(ref _image, value);
    }
    
    public ProgramLinkNodeViewModel(string name, int order ,Option<string> errorTitle, Option<string> errorMessage, IImage? image) : base(name, errorMessage)
    {
        _errorTitle = errorTitle.GetOrElse(string.Empty);
        Order       = order;
        _image      = image;
    }
    
    public void SetError(Option<string> errorTitle, Option<string> errorMessage)
    {
        ErrorTitle   = errorTitle.GetOrElse(string.Empty);
        ErrorMessage = errorMessage.GetOrElse(string.Empty);
    }
}
