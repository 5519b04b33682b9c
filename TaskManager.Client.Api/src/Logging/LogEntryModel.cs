/*
 * Body of a log entry sent by a client app; the level enum runs from 1 to 4 and the logging
 * controller translates it.
 */
namespace TaskManager.Client.Api.Logging
{
    public class LogEntryModel
    {
        public string LoggerName { get; set; }

        public string Message { get; set; }
        
        public string Data { get; set; }
        
        public string StackTrace { get; set; }
        public LogLevel Level { get; set; }

        public enum LogLevel
        {
            Debug = 1,
            Info = 2,
            Warn = 3,
            Error = 4
        }
    }
}
