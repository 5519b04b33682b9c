/*
 * Request body carrying the new name for a context.
 */
namespace TaskManager.Client.Api.Contexts.Model
{
    public class SetContextNameModel
    {
        public string Name { get; set; }
    }
}
