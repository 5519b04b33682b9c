namespace TaskManager.Common.Text;

/// <summary>
/// Replaces accented and other non-ASCII letters with their closest ASCII form.
/// </summary>
public interface IAsciiFolding
{
    string FoldToAscii(string text);
}
