/*
 * Request body for changing a context's color, limited by StringRange to the same twelve names
 * used on creation.
 */
using TaskManager.Infrastructure.ModelValidation;

namespace TaskManager.Client.Api.Contexts.Model
{
    public class SetColorModel
    {
        [StringRange(AllowedValues = new[] {
            "gray", "red", "orange", "yellow", "green", "teal", "aqua", "blue", "cornflower",
            "purple", "pink", "rose"
        })]
        public string? Color { get; set; }
    }
}
