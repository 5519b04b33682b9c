/*
 * Console entry point that reads a connection string, runs the migration with DbUp output sent to
 * the console, and returns 0 on success. On any exception it prints the exception in red and
 * returns -1.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging.Abstractions;

namespace TaskManager.ProfilesDB
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            // The first matching argument wins. For example, --connectionString=Data Source=a.db
            // yields "Data Source=a.db".
            var connectionString = args
                .Where(x => x.StartsWith("--connectionString="))
                .Select(x => x.Replace("--connectionString=", ""))
                .FirstOrDefault();

            // An argument with nothing after the prefix also falls back to the environment
            // variable.
            if (string.IsNullOrEmpty(connectionString))
                connectionString = Environment.GetEnvironmentVariable("taskman:application:db");

            // NullLogger discards the migrator's own messages, so only DbUp's console output is
            // shown.
            var migrator = new ProfilesDbMigrator(connectionString, NullLogger.Instance, b => b.LogToConsole());

            try
            {
                migrator.PerformSchemaMigration();
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(e);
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
