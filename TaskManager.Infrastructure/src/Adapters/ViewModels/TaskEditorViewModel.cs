/*
 * Bindable state of the task editor: parameter strings, run-count limiter, timer settings and the
 * list of program links. Its hash, taken from GetEqualityAttributes, covers all of these, so any
 * change to them or to a link's name or order changes the value TaskPresenter compares against its
 * saved baseline.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TaskManager.Infrastructure.Adapters.ViewModels;

public sealed class TaskEditorViewModel(
    string priority,
    string period,
    string runCount,
    IEnumerable<ProgramViewModel> programs,
    bool isRunCountLimited) : ModifiableViewModel
{
    private ObservableCollection<ProgramViewModel> _programs = new(programs);
    private bool _isRunCountLimited = isRunCountLimited;

    public string Priority { get; set; } = priority;
    public string Period   { get; set; } = period;
    public string RunCount { get; set; } = runCount;

    public bool IsRunCountLimited
    {
        get => _isRunCountLimited;
        set => SetProperty(ref _isRunCountLimited, value);
    }
    
    public bool IsTimerEnabled { get; set; } = false;
    public int  TimerTime        { get; set; }
    public int  TimerSensitivity { get; set; }
    
    public ObservableCollection<ProgramViewModel> Programs
    {
        get => _programs;
        set
        {
            // HasErrors is computed from Programs, so it is announced only when a different
            // collection is assigned; editing errors on existing items does not raise it here.
            if (SetProperty(ref _programs, value))
            {
                OnPropertyChanged(nameof(HasErrors));
            }
        }
    }

    public bool HasErrors => Programs.Any(p => !string.IsNullOrEmpty(p.ErrorMessage) || !string.IsNullOrEmpty(p.ErrorTitle));

    public override IEnumerable<object> GetEqualityAttributes()
    {
        yield return Priority;
        yield return Period;
        yield return RunCount;
        yield return IsTimerEnabled;
        yield return TimerTime;
        yield return TimerSensitivity;
        yield return IsRunCountLimited;

        // Each program contributes its own name-and-order hash in list position, so reordering the
        // list changes the result.
        foreach (var program in Programs)
        {
            yield return program;
        }
    }
}
