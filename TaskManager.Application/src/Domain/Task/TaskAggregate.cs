/*
 * Keeps one task's state (its parameters, its ordered links to programs and the errors attached to
 * those links) and changes it only through the command handlers bound in RegisterHandlers, each of
 * which records events describing what changed. Every link carries an execution Order. Linking or
 * unlinking renumbers links from the affected order onward and shifts error orders by the same
 * amount, because errors are matched to links by program name plus order. Adding and removing
 * errors both compare against the program's lowest-numbered-priority error to decide when to
 * announce a priority change. Snapshots capture and restore the whole state.
 */
using AgentModel;

using FunctionalProgramming;

using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task.Commands;
using TaskManager.Application.Domain.Task.Events;
using TaskManager.Application.Interface.Program.ValueObjects;

namespace TaskManager.Application.Domain.Task;

public class TaskAggregate : AggregateRoot<Guid> {
    /// <summary>
    /// Not used by any handler here; it is only passed through to and from snapshots.
    /// </summary>
    private readonly WatchDog _watchDogTimer;
    
    internal FList<ProgramLink> LinkedPrograms { get; private set; }
    public override Guid UniqueId { get; }
    public Guid ComponentUId { get; }
    internal string Name { get; private set; }
    public string FileName { get; private set; }
    public Parameter Priority { get; private set; }
    public Parameter Period { get; private set; }
    public RunCountParameter RunCount { get; private set; }
    /// <summary>
    /// Upper bound on the total number of links, checked before LinkPrograms adds any.
    /// </summary>
    public int ProgramLimit { get; }
    /// <summary>
    /// One entry per program name, link order and error; a new task starts with none.
    /// </summary>
    internal FList<ProgramLinkError> ProgramLinkErrors { get; private set; }

    internal TaskAggregate(Guid uniqueId, string fileName, Guid componentUId, string taskName,
        Parameter priority, Parameter period, Parameter runCount, WatchDog watchDogTimer, int programLimit
        , FList<ProgramLink> linkedPrograms) {
        UniqueId = uniqueId;
        FileName = fileName;
        ComponentUId = componentUId;
        Name = taskName;
        Priority = priority;
        Period = period;
        // Wraps the given parameter with its current value and a false flag, whereas the snapshot
        // constructor takes RunCount as stored.
        RunCount = new RunCountParameter(runCount, runCount.Value, false);
        _watchDogTimer = watchDogTimer;
        ProgramLimit = programLimit;
        LinkedPrograms = linkedPrograms;
        ProgramLinkErrors = FList<ProgramLinkError>.Empty;

        // Both constructors bind the same handler set, so a handler added to RegisterHandlers
        // serves both new and restored tasks.
        RegisterHandlers();
    }

    #region Snapshot

#pragma warning disable CS3001, CS3002
    internal TaskAggregate(TaskSnapshot snapshot) {
        ProgramLimit = snapshot.ProgramLimit;
        LinkedPrograms = snapshot.LinkedPrograms;
        Priority = snapshot.Priority;
        Period = snapshot.Period;
        RunCount = snapshot.RunCount;
        _watchDogTimer = snapshot.WatchDog;
        Name = snapshot.TaskName;
        FileName = snapshot.FileName;
        ComponentUId = snapshot.ComponentUId;
        UniqueId = snapshot.UniqueId;
        ProgramLinkErrors = snapshot.ProgramLinkErrors;

        RegisterHandlers();
    }

    internal static TaskAggregate FromSnapshot(TaskSnapshot snapshot) {
        var all = new TaskAggregate(snapshot);

        // A restored task with links re-announces them as a single ProgramsLinked event.
        if (!all.LinkedPrograms.IsEmpty)
            all.RecordEvent(new ProgramsLinked(all.ComponentUId, all.UniqueId, all.Name, all.LinkedPrograms));

        return all;
    }

    internal TaskSnapshot CreateSnapshot()
        => new(UniqueId, ComponentUId, FileName, Name, Priority, Period, RunCount, _watchDogTimer, ProgramLimit,
            LinkedPrograms, ProgramLinkErrors);
#pragma warning restore CS3001, CS3002

    #endregion

    #region Query

    /// <summary>
    /// Counts links rather than distinct names, so a result above 1 means the program is linked
    /// more than once.
    /// </summary>
    internal int GetProgramLinksCountByProgramName(ProgramName programName)
        => GetProgramLinkCount(programName);

    internal Option<ProgramLink> GetProgramLinkByName(ProgramName programName)
        => LinkedPrograms.FirstOrDefault(item => item.ProgramName == programName);

    internal Option<ProgramLinkError> GetHighPriorityErrorOfProgram(ProgramName programName)
        => GetHighPriorityErrorByProgramName(programName);

    /// <summary>
    /// AddProgramError prepends, but LinkPrograms and UnlinkPrograms rebuild the list sorted by
    /// Order, so the head is the newest error only until such a rebuild.
    /// </summary>
    internal Option<ProgramLinkError> GetLastError()
        => ProgramLinkErrors.Head;

    internal int GetErrorCount()
        => ProgramLinkErrors.Count();

    #endregion

    #region Handler

    private void RegisterHandlers() {
        RegisterHandler<Rename>(Handle);
        RegisterHandler<LinkPrograms>(Handle);
        RegisterHandler<RemoveProgramError<ProgramNotExistError>>(Handle);
        RegisterHandler<RemoveProgramError<MultiProgramCallError>>(Handle);
        RegisterHandler<AddProgramError>(Handle);
        RegisterHandler<ChangeTaskRunCount>(Handle);
        RegisterHandler<ChangeTaskPeriod>(Handle);
        RegisterHandler<ChangeTaskPriority>(Handle);
        RegisterHandler<ValidateProgramExistence>(Handle);
        RegisterHandler<ValidateProgramMultiCall>(Handle);
        RegisterHandler<UnlinkPrograms>(Handle);
        RegisterHandler<SwitchRunCountLimiter>(Handle);
    }

    private void Handle(AddProgramError c)
        => AddProgramError(c.Error, c.ProgramName);

    /// <summary>
    /// Drops every error of type TError on the named program. Nothing happens when none match, so
    /// removedErrors.Head below always exists.
    /// </summary>
    private void Handle<TError>(RemoveProgramError<TError> c) where TError : ProgramError {
        Option<FList<ProgramLinkError>>.Some(
                ProgramLinkErrors.Where(error => error.Error is TError && c.ProgramName == error.ProgramName))
            .If(errorsToRemove => !errorsToRemove.IsEmpty, errorsToRemove => {
                Option<FList<ProgramLinkError>>.Some(errorsToRemove)
                    .Tap(removedErrors => {
                        ProgramLinkErrors -= removedErrors;
                    })
                    .Tap(removedErrors => {
                        // Looked up after removal, so it sees only the program's remaining errors.
                        var highPriorityError = GetHighPriorityErrorByProgramName(c.ProgramName);

                        // Lower Priority numbers rank higher. For example, if an error of priority
                        // 1 is removed and the best remaining one has priority 3, then 3 > 1 and
                        // the change is announced. If the best remaining one has priority 0, it
                        // already led and no event is recorded.
                        highPriorityError.Match(highPriorityError => {
                            Option<ProgramLinkError>.Some(highPriorityError)
                                .Where(_ => highPriorityError.Error.Priority > removedErrors.Head.Error.Priority)
                                .Tap(_ => {
                                    RecordEvent(new HighPriorityProgramErrorChanged(ComponentUId, UniqueId,
                                        highPriorityError,
                                        GetLinksByProgramName(highPriorityError.ProgramName)));
                                });
                        }, () => {
                            // With no errors left, the program's link is announced as valid; this
                            // throws InvalidOperationException unless exactly one link has that
                            // name.
                            RecordEvent(new ProgramLinkBecomeValid(ComponentUId, UniqueId,
                                GetSingleProgramLinkByProgramName(c.ProgramName)));
                        });
                    });
            });
    }

    private void Handle(Rename c) {
        // A new name equal to the current one, ignoring case under the current culture, makes the
        // whole rename a no-op, even if the file name differs.
        Option<string>.Some(Name)
            .Where(s => !string.Equals(s, c.NewTaskName, StringComparison.CurrentCultureIgnoreCase))
            .Map(_ => FileName)
            .Tap(_ => {
                Name = c.NewTaskName;
            })
            .Tap(_ => {
                FileName = c.NewFileName;
            })
            .Tap(oldFileName => {
                RecordEvent(new TaskRenamed(oldFileName, c.NewFileName, c.NewTaskName));
            })
            .Ignore();
    }

    private void Handle(UnlinkPrograms c) {
        // updatedLinks is the list without every link equal to one in the command; LinkedPrograms
        // itself is not reassigned yet.
        Option<FList<ProgramLink>>.Some(LinkedPrograms)
            .Map(_ => LinkedPrograms.RemoveAll(existLink => c.ProgramLinks.Any(linkToBeRemoved => Equals(existLink, linkToBeRemoved))))
            .Tap(updatedLinks => {
                // Only links that were present and are now gone get a ProgramUnlinked event. This
                // check needs LinkedPrograms still unchanged, which is why the reassignment comes
                // in the next step.
                c.ProgramLinks.ForEach(link => {
                    Option<ProgramLink>.Some(link)
                        .Where(_ => LinkedPrograms.Contains(link) && !updatedLinks.Contains(link))
                        .Tap(_ => {
                            RecordEvent(new ProgramUnlinked(ComponentUId, UniqueId, link.ProgramName, link.Order));
                        });
                });
            })
            .Tap(updatedLinks => {
                // Renumbering starts at the smallest removed order, so links before the gap keep
                // their numbers.
                LinkedPrograms = OrderProgramsExecutionBy(updatedLinks, c.ProgramLinks.Min(l => l.Order));
            })
            .Tap(_ => {
                // Errors of removed links are dropped by name and order. The rest at or after the
                // gap shift down by the number of links in the command.
                ProgramLinkErrors = UpdateProgramLinkErrorsOrderBy(ProgramLinkErrors
                        .RemoveAll(err => c.ProgramLinks.Any(link =>
                            err.ProgramName == link.ProgramName && err.Order == link.Order))
                    , c.ProgramLinks.Min(l => l.Order), -c.ProgramLinks.Count());
            });
    }

    private void Handle(LinkPrograms c) {
        // Throws InvalidOperationException when the new total would exceed ProgramLimit, before
        // any state changes.
        Option<FList<ProgramLink>>.Some(LinkedPrograms)
            .Where(list => list.Count() + c.ProgramNames.Length <= ProgramLimit)
            .OrElse(() => throw new InvalidOperationException())
            .Tap(_ => {
                // ProgramNames and ProgramsExecutionOrder are read in parallel: name i gets order
                // i.
                var linksToAdd = FList.CreateRange(c.ProgramNames.Select((s, i)
                        => new ProgramLink(s, c.ProgramsExecutionOrder[i])));

                RecordEvent(new ProgramsLinked(ComponentUId, UniqueId, Name, linksToAdd));
                
                // New links are prepended, sorted by order and renumbered from the smallest new
                // order. For example, existing orders 0,1,2 plus one new link at 1 give positions
                // 0,1,2,3, so the links from order 1 on are renumbered 1, 2 and 3.
                LinkedPrograms = OrderProgramsExecutionBy(LinkedPrograms.AddRangeFirst(linksToAdd)
                    , c.ProgramsExecutionOrder.Min());
                // Errors at or after the insertion point shift up by the number of added links,
                // keeping them aligned with the shifted links.
                ProgramLinkErrors = UpdateProgramLinkErrorsOrderBy(ProgramLinkErrors
                    , c.ProgramsExecutionOrder.Min(), linksToAdd.Count());
            })
            .Tap(_ => {
                // Runs after the new links are in place, so a name that was already linked now
                // counts above 1. A name repeated in the command records ProgramMultiCalled once
                // per occurrence, while AddProgramError skips errors already present.
                c.ProgramNames.ForEach(programName => {
                    Option<ProgramName>.Some(programName)
                        .Where(name => GetProgramLinkCount(name) > 1)
                        .Tap(name => {
                            RecordEvent(new ProgramMultiCalled(ComponentUId, UniqueId, name));
                        })
                        .Tap(name => {
                            AddProgramError(new MultiProgramCallError(), name);
                        });
                });
            });
    }

    private void Handle(ChangeTaskRunCount c) {
        // Ignored while the flag is off or when the value is unchanged; the flag itself is changed
        // only by SwitchRunCountLimiter.
        if (!RunCount.IsEnabled || Equals(RunCount.Value, c.NewRunCount)) return;

        RunCount = RunCount.SetNewValue(c.NewRunCount);
        RecordEvent(new TaskRunCountChanged());
    }

    private void Handle(ChangeTaskPeriod c) {
        // No event and no change when the new period equals the current value.
        Option<Parameter>.Some(Period)
            .Where(p => !Equals(p.Value, c.NewPeriod))
            .Tap(p => {
                Period = p.WithNewValue(c.NewPeriod);
                RecordEvent(new TaskPeriodChanged());
            });
    }

    private void Handle(ChangeTaskPriority c) {
        // The event carries the updated priority value.
        Option<Parameter>.Some(Priority)
            .Where(p => !Equals(p.Value, c.NewPriority))
            .Tap(p => {
                Priority = p.WithNewValue(c.NewPriority);
                RecordEvent(new TaskPriorityChanged(UniqueId, Priority.Value));
            });
    }

    private void Handle(SwitchRunCountLimiter c) {
        // Only an actual change of the enabled state replaces RunCount and records an event.
        Option<RunCountParameter>.Some(RunCount)
            .Where(p => !Equals(p.IsEnabled, c.IsEnabled))
            .Tap(p => {
                RunCount = p.SetNewState(c.IsEnabled);
                RecordEvent(new TaskRunCountChanged());
            });
    }

    private void Handle(ValidateProgramExistence c) {
        // Each linked name missing from the command's list gets a ProgramNotExistError on every
        // one of its links.
        LinkedPrograms
            .DistinctBy(link => link.ProgramName)
            .Select(link => link.ProgramName)
            .ForEach(linkedProgramName => {
                Option<ProgramName>.Some(linkedProgramName)
                    .Where(programName => !c.ProgramNames.Contains(programName))
                    .Tap(programName => {
                        AddProgramError(new ProgramNotExistError(), programName);
                    });
            });
    }

    private void Handle(ValidateProgramMultiCall c) {
        // Every name linked more than once gets a MultiProgramCallError on each of its links.
        LinkedPrograms.GroupBy(link => link.ProgramName)
            .Where(group => group.Count() > 1)
            .ForEach(group => {
                AddProgramError(new MultiProgramCallError(), group.Key);
            });
    }

    #endregion

    private int GetProgramLinkCount(ProgramName programName)
        => LinkedPrograms.Count(pl => pl.ProgramName == programName);

    /// <summary>
    /// Links are sorted by order and each position becomes the new order for links at or after
    /// startOrder. For example, orders 0,1,3,4 with startOrder 2 become 0,1,2,3. An event is
    /// recorded for every link from startOrder on, even when its order does not change.
    /// </summary>
    private FList<ProgramLink> OrderProgramsExecutionBy(FList<ProgramLink> programLinks, int startOrder)
        => programLinks.OrderBy(x => x.Order)
            .Select((programLink, order) => {
                if (programLink.Order < startOrder) return programLink;
                RecordEvent(new ProgramLinkOrderChanged(ComponentUId, UniqueId, programLink.ProgramName,
                    programLink.Order,
                    order));
                return programLink.WithNewOrder(order);
            })
            .ToFList();

    /// <summary>
    /// Errors at or after startOrder shift by delta. For a negative delta the result is kept at
    /// least the error's position in the sorted list. For example, orders 0,3,4 with startOrder 1
    /// and delta -1 become 0, max(1,2)=2 and max(2,3)=3.
    /// </summary>
    private static FList<ProgramLinkError> UpdateProgramLinkErrorsOrderBy(FList<ProgramLinkError> programLinkErrors, int startOrder, int delta)
        => programLinkErrors
            .OrderBy(x => x.Order)
            .Select((error, order) => {
                return error.Order >= startOrder
                    ? error.WithNewOrder(int.IsNegative(delta) ? int.Max(order, error.Order + delta)
                        : error.Order + delta)
                    : error;
            })
            .ToFList();

    /// <summary>
    /// Folds over the errors and keeps the named program's error with the smallest Priority number;
    /// on a tie the one met first in the list wins, because the comparison is strict.
    /// </summary>
    private Option<ProgramLinkError> GetHighPriorityErrorByProgramName(ProgramName programName)
        => ProgramLinkErrors.Aggregate(Option<ProgramLinkError>.None,
            (acc, current) => {
                return Option<ProgramLinkError>.Some(current)
                    .Where(c => c.ProgramName == programName)
                    .Where(c => acc.Map(linkError => c.Error.Priority < linkError.Error.Priority).GetOrElse(true))
                    .OrElse(acc);
            });

    private FList<ProgramLink> GetLinksByProgramName(ProgramName programName)
        => LinkedPrograms.Where(l => l.ProgramName == programName);

    /// <summary>
    /// Builds one error per link of the program, using that link's order. Errors already in the
    /// list are skipped, and each new one is prepended to ProgramLinkErrors inside the fold.
    /// </summary>
    private void AddProgramError(ProgramError programError, ProgramName programName) {
        Option<FList<ProgramLinkError>>.Some(LinkedPrograms
                .Aggregate(FList<ProgramLinkError>.Empty,
                    (acc, current) => {
                        return Option<ProgramLink>.Some(current)
                            .Where(c => programName == current.ProgramName)
                            .Match(c => {
                                return Option<ProgramLinkError>
                                    .Some(new ProgramLinkError(programError, programName, current.Order))
                                    .Where(linkError => !ProgramLinkErrors.Contains(linkError))
                                    .Match(linkError => {
                                        ProgramLinkErrors = ProgramLinkErrors.AddFirst(linkError);
                                        return acc.AddFirst(linkError);
                                    },
                                        () => acc);
                            }, () => acc);
                    }))
            .Where(newProgramLinkErrors => !newProgramLinkErrors.IsEmpty)
            .Tap(c => {
                // Recorded only if at least one error was new. The count is the total across all
                // programs, not just this one.
                RecordEvent(new ProgramErrorAdded(ComponentUId, UniqueId, programName, ProgramLinkErrors.Count(),
                    programError));
            })
            .Tap(newProgramLinkErrors => {
                // A priority change is announced when the program's top error now shares its
                // priority with any newly added error, even if an equal-priority error was already
                // on top.
                GetHighPriorityErrorByProgramName(programName)
                    .Tap(e => {
                        Option<ProgramLinkError>.Some(e)
                            .If(_ => newProgramLinkErrors.Any(er => er.Error.Priority == e.Error.Priority)
                                , c => {
                                    RecordEvent(new HighPriorityProgramErrorChanged(ComponentUId, UniqueId, e
                                        , GetLinksByProgramName(e.ProgramName)));
                                });
                    });
            });
    }

    /// <summary>
    /// Throws InvalidOperationException when the name has no link; callers expect exactly one.
    /// </summary>
    private ProgramLink GetSingleProgramLinkByProgramName(ProgramName programName) =>
        Option<ProgramLink>.AsOption(GetLinksByProgramName(programName).SingleOrDefault())
            .GetOrElse(() => throw new InvalidOperationException());
}
