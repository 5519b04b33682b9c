/*
 * Declares a builder that turns a sequence of ICommand objects into an
 * IConsentedViewStateRestorationQuery.
 */
using System.Collections.Generic;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Infrastructure.Synchronization.Views;

public interface IBuildConsentedViewStateRestorationQuery
{
    IConsentedViewStateRestorationQuery Build(IEnumerable<ICommand> commands);
}
