/*
 * Maps a color string to an integer preset number.
 */
namespace TaskManager.ReadModel.Contexts;

public interface IMapContextColorsToPresetNum
{
    int GetPresetNum(string color);
}
