namespace TaskManager.Client.Api.Common.ApplicationData
{
    public static class PipeExtensions
    {
        /// <summary>
        /// Hands the value to the function and returns its result, so wrappers can be chained.
        /// </summary>
        public static TResult Pipe<T, TResult>(this T value, Func<T, TResult> function)
        {
            return function(value);
        }
    }
}
