/*
 * Request body carrying a single integer preset number.
 */
namespace TaskManager.Client.Api.Contexts.Model
{
    public class SetPresetNumModel
    {
        public int PresetNum { get; set; }
    }
}
