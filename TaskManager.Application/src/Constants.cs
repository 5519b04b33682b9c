/*
 * Fixed names for the task and task manager plugins, the task file extension and catalog, and the
 * path-length limit that AddNew checks.
 */
namespace TaskManager.Application
{
    public class Constants
    {
        public static string TaskManagerPluginName => "task_manager_editor.plugin";
        public static string TaskPluginName => "task_editor.plugin";
        public static string TaskFileExtension => ".json";
        public static string TaskManagerCatalogName => "TaskManager";
        public static int MaxFileNameLength => 260;
    }
}
