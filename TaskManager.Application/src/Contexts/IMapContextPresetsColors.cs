namespace TaskManager.Application.Contexts;
/// <summary>
/// Maps a requested preset number to its color.
/// </summary>
public interface IMapContextPresetsColors
{
  /// <summary>
  /// The same preset number always maps to one color string.
  /// </summary>
  string GetColor(int presetNum);
}
