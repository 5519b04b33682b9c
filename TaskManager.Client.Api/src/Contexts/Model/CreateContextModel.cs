/*
 * Request body for creating a context: a name plus an optional color, which StringRange limits to
 * the twelve listed names.
 */
using TaskManager.Infrastructure.ModelValidation;

namespace TaskManager.Client.Api.Contexts.Model
{
    public class CreateContextModel
    {
        public string Name { get; set; }

        [StringRange(AllowedValues = new[] {
            "gray", "red", "orange", "yellow", "green", "teal", "aqua", "blue", "cornflower",
            "purple", "pink", "rose"
        })]
        public string? Color { get; set; }
    }
}
