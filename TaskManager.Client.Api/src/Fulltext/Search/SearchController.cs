/*
 * Serves the search endpoints. Issue, collaborator and contact searches validate the body and run
 * a query through the read model. If the Lucene index is found corrupt, they publish a message
 * asking for that user's index to be rebuilt and then rethrow, so the request still fails. User
 * search looks people up by e-mail in the public users catalog, pages the matches in memory,
 * rewrites avatar URLs through the proxy and reports whether the caller may send an invitation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lucene.Net.Index;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application.Users;
using TaskManager.Client.Api.Fulltext.Search.Models;
using TaskManager.Common;
using TaskManager.Common.Avatars;
using TaskManager.Common.Messaging;
using TaskManager.Common.ReadModel;
using TaskManager.EventSourcing.Store;
using TaskManager.Infrastructure.Users;
using TaskManager.Messaging.Abstractions.Bus;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Contacts;
using TaskManager.ReadModel.Issues.Contract;
using TaskManager.ReadModel.Issues.Queries;
using TaskManager.ReadModel.Users;

namespace TaskManager.Client.Api.Fulltext.Search
{
    [Route("search")]
    public class SearchController : UserSpecificController
    {
        private readonly IReadModel _readModel;
        private readonly IPublicUsersCatalog _publicUsersCatalog;
        private readonly IAvatarsProxy _avatarsProxy;
        private readonly IUsersInvitationsRepository _usersInvitationsRepository;
        private readonly IPublishMessage _messages;

        public SearchController(
            IReadModel readModel,
            IPublicUsersCatalog publicUsersCatalog,
            IAvatarsProxy avatarsProxy,
            IUsersInvitationsRepository usersInvitationsRepository,
            IPublishMessage messages)
        {
            _readModel = readModel;
            _publicUsersCatalog = publicUsersCatalog;
            _avatarsProxy = avatarsProxy;
            _usersInvitationsRepository = usersInvitationsRepository;
            _messages = messages;
        }

        [HttpPost("issues")]
        public async Task<ActionResult> QueryIssues(IssuesFulltextQueryModel model)
        {
            if (!ModelState.IsValid)
            {
                // Invalid input gets a bare 400, without the ModelState errors.
                return BadRequest();
            }

            IssuesSearchResult result;

            try
            {
                result = await _readModel.Query(
                    new IssuesSearchQuery(UserId, model.Query));
            }
            catch (CorruptIndexException) // handle exception for broken indices
            {
                // The message is published before the rethrow, so every failing request publishes
                // one rebuild message and the caller still sees the error.
                _messages.Publish(new RebuildIssuesFulltextIndexMessage(UserId));

                throw; // rethrow to tell user about problem and inform dev about it
            }

            return Ok(result);
        }

        [HttpPost("collaborators")]
        public async Task<ActionResult> Query(CollaboratorsFulltextQueryModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            CollaboratorsSearchResult result;

            try
            {
                // The query text, the caller, the paging values and the real-users flag are passed
                // to the query unchanged.
                result = await _readModel.Query<CollaboratorsSearchResult>(
                    new CollaboratorsFulltextSearchQuery(
                        model.Query,
                        UserId,
                        model.PageIndex,
                        model.PageSize,
                        model.OnlyRealUsers));
            }
            catch (CorruptIndexException)
            {
                _messages.Publish(new RebuildCollaboratorsFulltextIndexMessage(UserId));

                throw;
            }

            return Ok(result);
        }

        [HttpPost("contacts")]
        public async Task<ActionResult> Query(ContactsFulltextQueryModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            ContactsSearchResult result;

            try
            {
                result = await _readModel.Query<ContactsSearchResult>(
                    new ContactsFulltextSearchQuery(
                        model.Query,
                        UserId,
                        model.PageIndex,
                        model.PageSize,
                        model.OnlyRealUsers));
            }
            catch (CorruptIndexException)
            {
                // A corrupt index during contact search publishes the same collaborators rebuild
                // message as the collaborator endpoint.
                _messages.Publish(new RebuildCollaboratorsFulltextIndexMessage(UserId));

                throw;
            }

            return Ok(result);
        }

        [HttpPost("users")]
        public async Task<ActionResult> Query(UsersQueryModel model)
        {
            if (!ModelState.IsValid)
            {
                return BadRequest();
            }

            // Trimmed before both the catalog lookup and the invitation lookup, so surrounding
            // spaces do not change either match.
            model.Email = model.Email?.Trim();

            var users = (await _publicUsersCatalog.GetByEmail(model.Email)).ToList();

            var canInvite = false;
            
            // Invitations are only looked up when no user has this e-mail; if any user matches,
            // canInvite stays false.
            if (!users.Any())
            {
                var invitation = await _usersInvitationsRepository.GetByEmail(UserId, model.Email);

                // Inviting is allowed when this caller has no earlier invitation to the address,
                // or when that invitation is more than three months older than application UTC
                // time. An invitation from four months ago permits a new one; one from two months
                // ago does not.
                canInvite = invitation == null || 
                    invitation.InvitedAt < ApplicationTime.UtcNow.AddMonths(-3);
            }

            return Ok(new UsersSearchResult
            {
                PageIndex = model.PageIndex,
                Results = users
                            .Skip(model.PageIndex * model.PageSize)
                            .Take(model.PageSize)
                            .Select(x =>
                            {
                                // The Select is deferred, so the rewrite happens when the result
                                // is enumerated, and the rewritten path is stored back on the user
                                // object itself.
                                x.AvatarPath = _avatarsProxy.RewriteUrl(x.AvatarPath);

                                return x;
                            }),
                TotalItems = users.Count,
                CanInvite = canInvite
            });
        }
    }
}
