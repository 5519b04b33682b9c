using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TaskManager.ReadModel.IssuesManagementModes;

namespace TaskManager.Client.Api.IssuesManagementMode.Model
{
    public class ManagementModeModel
    {
        /// <summary>
        /// The mode is read as its name, so a client sends "Simple", not a number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public TaskManager.ReadModel.IssuesManagementModes.ManagementMode Mode { get; set; }
    }
}
