/*
 * A read-only collection of text lines that is fed to recognizers. The enumerable constructor
 * copies its input into a private list, and the string constructor wraps a single line.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TaskManager.Infrastructure.Recognition.Issues.Parameters
{
    public class TextLines : IReadOnlyCollection<string>
    {
        readonly List<string> _lines;

        public TextLines(IEnumerable<string> lines)
        {
            _lines = lines.ToList();
        }
        
        public TextLines(string line) 
        {
            _lines = [line];
        }

        public IEnumerator<string> GetEnumerator() => _lines.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int Count => _lines.Count;
    }
}
