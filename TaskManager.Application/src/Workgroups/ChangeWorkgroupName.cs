/*
 * Asks to rename a workgroup on behalf of an editor; the handler saves only if ChangeName reports
 * true.
 */
using TaskManager.EventSourcing.Commands;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;

namespace TaskManager.Application.Workgroups
{
    public class ChangeWorkgroupName : Command
    {
        public Id<Workgroup> WorkgroupId { get; set; }
        public Id<User> EditorId  { get; set; }
        public string Name { get; set; }
    }
}
