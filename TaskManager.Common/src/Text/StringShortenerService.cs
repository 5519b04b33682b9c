/*
 * Limits text to maxLength characters. It returns the text whole when it fits, otherwise with
 * trailing whitespace trimmed, and otherwise cut with "..." appended.
 */
using System.Collections.Concurrent;

namespace TaskManager.Common.Text
{
    public class StringShortenerService : IShortenString
    {
        private const string TrimmedEndingString = "...";

        public string ShortenString(string input, int maxLength)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            if (input.Length <= maxLength)
            {
                return input;
            }

            string output = input.TrimEnd();
            if (output.Length <= maxLength)
            {
                return output;
            }

            // For a maxLength of 4 or less, the text is cut with no ellipsis.
            if (TrimmedEndingString.Length + 1 >= maxLength)
            {
                return input.Substring(0, maxLength);
            }

            // A maxLength of 10 on "Hello wonderful world" keeps 7 characters, giving "Hello
            // w...".
            output = input.Substring(0, maxLength - TrimmedEndingString.Length);
            output += TrimmedEndingString;
            return output;
        }
    }
}
