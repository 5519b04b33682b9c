namespace TaskManager.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Keeps the clock value and drops the kind, so the value is read as neither UTC nor local.
        /// </summary>
        public static DateTime SpecifyUnspecified(this DateTime dateTime)
        {
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
        }
    }
}
