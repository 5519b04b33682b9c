/*
 * A Stopwatch that stops when it is disposed, so a using block times its own body.
 */
using System.Diagnostics;

namespace TaskManager.Common;

public class StopwatchDisposable: Stopwatch, IDisposable
{
    public void Dispose()
    {
        Stop();
    }
}
