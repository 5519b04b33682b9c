/*
 * Command to set a context's colour from a numbered preset, given the editing user's id.
 */
using TaskManager.Common;
using TaskManager.Domain.Contexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts
{
    public class SetContextPresetNum : Command
    {
        public Id<Context> ContextId { get; set; }

        public Id<Domain.Users.User> EditorId { get; set; }

        public int PresetNum { get; set; }
    }
}
