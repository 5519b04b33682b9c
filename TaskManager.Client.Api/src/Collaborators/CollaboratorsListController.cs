/*
 * Serves the collaborator endpoints for the signed-in user: lists of collaborators and contacts,
 * the current collaborator, email-confirmation reminders, alias checks and collaborator creation.
 * Reads build query objects that carry the UserId from the base controller and send them to the
 * injected read model. Writes go out as commands through the dispatcher. The most-popular
 * endpoints run a ranked query first. When it returns fewer items than asked for, a second query
 * fills the remaining slots and excludes the user ids already listed. Both alias-validation routes
 * share one private helper, and every alias is built by the injected alias builder.
 */
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application;
using TaskManager.Application.Collaborators;
using TaskManager.Application.Users;
using TaskManager.Client.Api.Collaborators.Models;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;
using TaskManager.Identity;
using TaskManager.Common;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Common;
using TaskManager.ReadModel.Contacts;
using TaskManager.ReadModel.Users;
using Microsoft.Extensions.Logging;

namespace TaskManager.Client.Api.Collaborators
{
    [Route("collaborators")]
    public class CollaboratorsListController : UserSpecificController
    {
        private readonly IDispatchCommand _commands;
        private readonly IReadModel _readModel;
        private readonly IBuildCollaboratorAlias _aliasBuilder;
        private readonly IGenerateCollaboratorId _collaboratorIdGenerator;
        private readonly ILogger _log;

        public CollaboratorsListController(
            IDispatchCommand commands,
            IReadModel readModel,
            IBuildCollaboratorAlias aliasBuilder,
            IGenerateCollaboratorId collaboratorIdGenerator,
            ILoggerFactory loggerFactory)

        {
            _commands = commands;
            _readModel = readModel;
            _aliasBuilder = aliasBuilder;
            _collaboratorIdGenerator = collaboratorIdGenerator;
            // The logger category is a fixed string, so entries appear under that name rather than
            // under this class's type name.
            _log = loggerFactory.CreateLogger("CollaboratorsController");
        }

        [HttpGet]
        public async Task<ActionResult> List(
            [FromQuery]string query = "",
            [FromQuery]int maxItemsCount = 5)
        {
            // When the caller leaves out the parameters, an empty search string and a limit of
            // five are used, and the caller's UserId goes into the query with them.
            var model = await _readModel.Query(new CollaboratorsListQuery(query, UserId, maxItemsCount));
            return Ok(model);
        }

        [HttpPost]
        [Route("byIds")]
        public async Task<ActionResult> ListByIds(GetCollaboratorsByIdsModel model)
        {
            // The typed ids are unwrapped to their raw values. If the Ids collection is missing,
            // the query receives null rather than an empty array.
            var result = await _readModel.Query(new CollaboratorsListByIdsQuery(
                UserId, ids: model.Ids?.Select(x => x.Value).ToArray()));
            return Ok(result);
        }

        [HttpPost]
        [Route("byUserIds")]
        public async Task<ActionResult> ListByUserIds(GetCollaboratorsByUserIdsModel model)
        {
            // This works like ListByIds: a missing UserIds collection is passed on as null, not as
            // an empty array.
            var result = await _readModel.Query(new CollaboratorsListByUserIdsQuery(
                UserId, userIds: model.UserIds?.Select(x => x.Value).ToArray()));
            return Ok(result);
        }

        [HttpGet("recentlyUsedContacts")]
        public async Task<ActionResult> RecentlyUsedContactsList(int maxItemsCount = 5)
        {
            var contacts = await _readModel.Query(new RecentlyUsedContactsQuery(UserId, maxItemsCount));
            var model = contacts.ToList();
            return Ok(model);
        }

        [HttpGet("assignees/mostPopular")]
        public async Task<ActionResult> MostPopularAssigneesList(int maxItemsCount = 5)
        {
            var collaborators = await _readModel.Query(
                new MostPopularCollaboratorsQuery(UserId, maxItemsCount));
            var popular = collaborators.ToList();

            // Fill-up step. For example, with maxItemsCount 5 and three popular assignees, the
            // current collaborator is read for its IsVerified flag. Two more collaborators are
            // then requested, excluding the three user ids already in the list.
            if (popular.Count < maxItemsCount)
            {
                var currentUser = await _readModel.Query(new CurrentCollaboratorQuery(UserId));
                var listedUserIds = popular.Select(x => x.UserId).ToArray();
                var others = await _readModel.Query(
                    new CollaboratorsListExceptUserIdsQuery(
                        UserId, currentUser!.IsVerified, listedUserIds,
                        maxItemsCount - popular.Count));
                popular.AddRange(others);
            }

            return Ok(popular);
        }

        [HttpGet("requesters/mostPopular")]
        public async Task<ActionResult> MostPopularRequestersList(int maxItemsCount = 5)
        {
            // The list capacity is preset to the requested count. A negative maxItemsCount makes
            // this constructor throw before any query runs.
            var popular = new List<CollaboratorData>(maxItemsCount);

            var requesters = await _readModel.Query(
                new MostPopularRequestersQuery(UserId, maxItemsCount));
            popular.AddRange(requesters);

            // Unlike the assignee list, this fill-up does not read the current collaborator. It
            // asks only for users outside the listed ids, up to the number of remaining slots.
            if (popular.Count < maxItemsCount)
            {
                var listedUserIds = popular.Select(x => x.UserId).ToArray();
                var users = await _readModel.Query(
                    new RealUsersListExceptUserIdsQuery(
                        UserId, listedUserIds,
                        maxItemsCount - popular.Count));
                popular.AddRange(users);
            }
            return Ok(popular);
        }

        [HttpGet("contacts/mostPopular")]
        public async Task<ActionResult> MostPopularContactsList(int maxItemsCount = 5)
        {
            var contacts = await _readModel.Query(
                new MostPopularContactsQuery(UserId, maxItemsCount));
            var popular = contacts.ToList();

            if (popular.Count < maxItemsCount)
            {
                var currentUser = await _readModel.Query(new CurrentCollaboratorQuery(UserId));
                // Only CollaboratorContact entries carry a user id to exclude. Other entries map
                // to null and are filtered out, so they never restrict the fill-up query.
                var listedUserIds = popular.Select(x =>
                    {
                        if (x is CollaboratorContact container)
                            return container.Contact.UserId;
                        return null;
                    })
                    .Where(x => x != null).ToArray();
                var others = await _readModel.Query(
                    new CollaboratorsListExceptUserIdsQuery(
                        UserId, currentUser!.IsVerified, listedUserIds,
                        maxItemsCount - popular.Count));
                // Fill-up collaborators are wrapped as CollaboratorContact so they match the type
                // of the contact entries already in the list.
                popular.AddRange(others.Select(x => new CollaboratorContact {Contact = x}));
            }
            return Ok(popular);
        }

        [HttpGet("me")]
        public async Task<ActionResult<CollaboratorData>> Current()
        {
            var collaborator = await _readModel.Query(new CurrentCollaboratorQuery(UserId));
            // A missing current collaborator is logged at Critical level and answered with 404.
            if (collaborator == null)
            {
                Log.CurrentCollaboratorNotFound(_log, UserId);
                return NotFound();
            }
            return Ok(collaborator);
        }

        [HttpGet("me/confirmationReminder")]
        public async Task<ActionResult<CollaboratorEmailConfirmationReminderData>> HasEmailConfirmationRemainder()
        {
            var isVerified = await _readModel.Query(
                new CheckUserIsVerifiedQuery(HttpContext.Request.GetUserId()));
            // A verified user gets a reminder already marked as dismissed, and no stored reminder
            // is read. This check takes its user id from the request, not from the base-controller
            // UserId.
            if (isVerified)
                return Ok(new CollaboratorEmailConfirmationReminderData {IsDismissed = true});

            var reminder = await _readModel.Query(new EmailConfirmationReminderQuery(UserId));
            return Ok(reminder);
        }

        [HttpPost("me/dismissConfirmationReminder")]
        public async Task DismissEmailConfirmationRemainder()
        {
            // Nothing is returned. The endpoint completes once the dismiss command has been sent.
            await _commands.SendAsync(new EmailConfirmationReminderDismiss
                                          {
                                              UserId = UserId
                                          });
        }

        [HttpPost("displayName/validate")]
        public async Task<ActionResult<bool>> ValidateDisplayName(
            [FromBody]DisplayNameValidationModel model)
        {
            // The display name is converted to an alias first, so the availability check runs on
            // the alias that would be generated, not on the raw name.
            var alias = _aliasBuilder.FromDisplayName(model.DisplayName);
            var isValid = await IsAliasAvailable(model.UserId, alias);

            return Ok(new {isValid});
        }

        [HttpPost("alias/fromDisplayName")]
        public ActionResult<string> GenerateAlias(
            [FromBody]GenerateAliasModel model)
        {
            var alias = _aliasBuilder.FromDisplayName(model.DisplayName);
            return Ok(new {alias});
        }

        [HttpPost("alias/validate")]
        public async Task<ActionResult<bool>> ValidateAlias(
            [FromBody]AliasValidationModel model)
        {
            // A missing user id becomes Id<User>.Unknown, so the helper always receives a value
            // and passes its string form. The display-name route, by contrast, can pass a null id
            // through.
            var isValid = await IsAliasAvailable(model.UserId ?? Id<User>.Unknown, model.Alias);

            return Ok(new {isValid});
        }

        [HttpPost]
        public async Task<ActionResult> AddCollaborator(
            [FromBody]CreateCollaboratorModel userData)
        {
            // A collaborator id supplied by the client is kept. Otherwise one is generated from
            // the user id.
            var collaboratorId = userData.CollaboratorId ?? _collaboratorIdGenerator.GenerateFor(userData.UserId);
            await _commands.SendAsync(new CreateCollaborator
                                          {
                                              CollaboratorId = collaboratorId,
                                              DisplayName = userData.DisplayName,
                                              OriginalDisplayName = userData.OriginalDisplayName,
                                              Email = userData.Email,

                                              UserId = userData.UserId,
                                              AvatarPath = userData.AvatarPath,
                                              AvatarVariant = userData.AvatarVariant
                                          });

            // Responds with 202 and the collaborator id, so the caller learns the id even when it
            // was generated here.
            return Accepted(new {Id = collaboratorId});
        }

        private async Task<bool> IsAliasAvailable(Id<User>? collaboratorUserId, string? alias)
        {
            // Empty or whitespace-only aliases are reported as available without querying; for
            // example, an alias of "  " returns true.
            if (string.IsNullOrWhiteSpace(alias))
                return true;

            var isAvailable = await _readModel.Query(new CheckAliasAvailableQuery(
                collaboratorUserId.HasValue ? (string)collaboratorUserId.Value : null, alias));
            return isAvailable;
        }

        /// <summary>
        /// Logging is built on LoggerMessage.Define, which creates the formatting delegate once and
        /// reuses it on every call.
        /// </summary>
        private static class Log
        {
            /// <summary>
            /// Null is passed for the exception because the not-found case has no exception to
            /// attach.
            /// </summary>
            public static void CurrentCollaboratorNotFound(ILogger log, Id<User> userId) =>
                CurrentCollaboratorNotFoundMessage(log, userId, null);
 
            private static readonly Action<ILogger, string, Exception> CurrentCollaboratorNotFoundMessage =
                LoggerMessage.Define<string>(LogLevel.Critical, new EventId(0, nameof(CurrentCollaboratorNotFound)),
                                             "Current collaborator {UserId} not found");
        }
    }
}
