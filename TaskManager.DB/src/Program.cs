/*
 * Command-line entry that reads a connection string and a data-migration flag. It always runs the
 * schema migration and runs the data migration only when the flag parses as true. It returns 0 on
 * success, or -1 after printing any exception.
 */
using DbUp.Builder;
using Microsoft.Extensions.Logging.Abstractions;

namespace TaskManager.DB
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            var connectionString = args
                .Where(x => x.StartsWith("--connectionString="))
                .Select(x => x.Replace("--connectionString=", ""))
                .FirstOrDefault();

            if (string.IsNullOrEmpty(connectionString))
            {
                // Used only when no non-empty --connectionString= argument is given.
                connectionString = Environment.GetEnvironmentVariable("taskman:application:db");
            }

            var isDataMigration = (args.FirstOrDefault(x => x.StartsWith("--dataUpgrade=")) ?? "").Replace("--dataUpgrade=", "");
            // A missing or unparsable value leaves the flag false, so data migration is opt-in.
            bool.TryParse(isDataMigration, out bool isDataMigrationEnabled);

            // NullLogger discards DbMigrator's own messages; console output comes from DbUp
            // through LogToConsole.
            var migrator = new DbMigrator(connectionString, NullLogger.Instance, (b => b.LogToConsole()));

            try
            {
                migrator.PerformSchemaMigration();
                
                if (isDataMigrationEnabled)
                    migrator.PerformDataMigration();
            }
            catch (Exception exception)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(exception);
                Console.ResetColor();
                return -1;
            }

            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("Success!");
            Console.ResetColor();
            return 0;
        }
    }
}
