/*
 * Links a device id to a view type for one change, as a stored row.
 */
namespace TaskManager.Infrastructure.Synchronization.StateChanges.Model
{
    public class ViewEditorDevice
    {
        public long RowId { get; set; }
        public string ChangeId { get; set; } 
        public string ViewType { get; set; }
        public string DeviceId { get; set; }
    }
}
