/*
 * Pairs a discovered workspace folder's name with its full path.
 */
namespace TaskManager.LogsCollector
{
    internal struct Workspace
    {
        public string Name { get; set; }
        
        public string Path { get; set; }
    }
}
