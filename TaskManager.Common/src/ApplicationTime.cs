using System.ComponentModel;

namespace TaskManager.Common;

public static class ApplicationTime
{
    /// <summary>
    /// Current date and time in UTC. Should be used instead of DateTime.UtcNow
    /// </summary>
    public static DateTime UtcNow
    {
        // A thread that never replaced the logic has a null field and falls back to the default,
        // so each thread starts on the real clock.
        get { return (_currentUtcLogic ?? _defaultUtcLogic).Invoke(); }
    }

    /// <summary>
    /// Changes the current UtcNow logic to use the given logic instead. Invoking <see cref="_revertToDefaultUtcLogic"/> will set the logic back to the default one.
    /// This method is meant to be used as an advanced option for testing only.
    /// </summary>
    /// <param name="newCurrentUtcTimeLogic">The new logic</param>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static void _replaceCurrentUtcTimeLogic(Func<DateTime> newCurrentUtcTimeLogic)
    {
        _currentUtcLogic = newCurrentUtcTimeLogic;
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public static void _revertToDefaultUtcLogic()
    {
        _currentUtcLogic = _defaultUtcLogic;
    }

    private static readonly Func<DateTime> _defaultUtcLogic = () => DateTime.UtcNow;

    /// <summary>
    /// ThreadStatic, so a replacement made by one test thread is invisible to other threads; it is
    /// also not carried across awaits that resume on another thread.
    /// </summary>
    [ThreadStatic] private static Func<DateTime>? _currentUtcLogic;
}
