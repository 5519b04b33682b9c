/*
 * Accepts AddWorkgroupGuest commands and does nothing with them, so they change no state.
 */
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups
{
    public class AddWorkgroupGuestHandler : IHandleCommand<AddWorkgroupGuest>
    {
        public void Handle(AddWorkgroupGuest command)
        {
        }
    }
}
