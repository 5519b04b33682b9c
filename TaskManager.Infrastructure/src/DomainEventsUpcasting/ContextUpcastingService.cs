/*
 * Rewrites older context events into their current shapes, turning the stored preset number into a
 * color through the injected preset-to-color mapping. The override matches the event's concrete
 * type and sends each of the three known old types to its own overload, which returns a
 * one-element collection; any other type gets null. Each new event takes the old event as its last
 * constructor argument.
 */
using TaskManager.Application.Contexts;
using TaskManager.Domain.Contexts;
using TaskManager.Domain.Contexts.Events.ContextColorSet;
using TaskManager.Domain.Contexts.Events.ContextCreated;
using TaskManager.Domain.Contexts.Events.ContextPresetNumSet;
using TaskManager.Domain.Contexts.Events.IssueAttachedToContext;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.DomainEventsUpcasting
{
    public class ContextUpcastingService : EventsUpcastingService<Context>
    {
        /// <summary>
        /// Injected mapping whose GetColor turns a preset number into the color that all three
        /// conversions store in place of that number.
        /// </summary>
        private readonly IMapContextPresetsColors _contextPresetsColors;
        public ContextUpcastingService(IMapContextPresetsColors contextPresetsColors) =>
            _contextPresetsColors = contextPresetsColors;

        protected override IReadOnlyCollection<IEvent>? Upcast(IEvent @event, IGenerateNextEventId eventIdGenerator) =>
            @event switch
            {
                ContextCreatedV1 contextCreated => Upcast(contextCreated),
                ContextPresetNumSetV1 presetSet => Upcast(presetSet),
                IssueAttachedToContextV1 issueAttached => Upcast(issueAttached),
                _ => null
            };

        /// <summary>
        /// Id, owner and name are copied unchanged; only PresetNum is replaced, by the color
        /// GetColor returns for it.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(ContextCreatedV1 contextCreated) =>
        [
            new ContextCreatedV2(contextCreated.Id, contextCreated.OwnerId, contextCreated.Name,
                _contextPresetsColors.GetColor(contextCreated.PresetNum), contextCreated)
        ];

        /// <summary>
        /// A preset change becomes ContextColorSetV1, a different event type rather than a newer
        /// version of the same one, with the collaborator id kept and the preset resolved to a
        /// color.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(ContextPresetNumSetV1 presetSet) =>
        [
            new ContextColorSetV1(presetSet.Id, presetSet.CollaboratorId, _contextPresetsColors.GetColor(presetSet.PresetNum), presetSet)
        ];

        /// <summary>
        /// User, context, issue and name are copied; the preset number is again resolved to a
        /// color, which sits between the issue id and the name.
        /// </summary>
        IReadOnlyCollection<IEvent> Upcast(IssueAttachedToContextV1 issueAttached) =>
        [
            new IssueAttachedToContextV2(issueAttached.UserId, issueAttached.ContextId, issueAttached.IssueId,
                _contextPresetsColors.GetColor(issueAttached.PresetNum), issueAttached.Name, issueAttached)
        ];
    }
}
