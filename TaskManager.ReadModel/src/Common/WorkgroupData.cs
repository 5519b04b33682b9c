/*
 * Plain settable record of a workgroup's id, name and avatar details, used as a workgroup
 * contact's payload.
 */
namespace TaskManager.ReadModel.Common
{
    public class WorkgroupData
    {
        public string WorkgroupId { get; set; }
        public string Name { get; set; }
        public string AvatarColor { get; set; }
        public string AvatarPath { get; set; }
    }
}
