/*
 * Request body for the POST sync endpoint, carrying the client's last known change id.
 */
namespace TaskManager.Client.Api.StateSync;

public class StateSynchronizationModel
    {
        public string ChangeId { get; set; }
    }
