namespace TaskManager.Common.Text
{
    public interface IShortenString
    {
        /// <summary>
        /// maxLength is the upper bound for the returned string.
        /// </summary>
        string ShortenString(string input, int maxLength);
    }
}
