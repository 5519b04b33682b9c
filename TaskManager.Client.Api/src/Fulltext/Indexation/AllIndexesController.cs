/*
 * Rebuilds full-text indexes from the read model on a PUT. Every issue details view is fed to an
 * issue indexer; then verified or virtual collaborators, followed by every workgroup, are fed to a
 * single contacts indexer. Each indexer comes from a factory keyed on the injected user profile
 * and is disposed when its using block ends, so issue indexing completes before contact indexing
 * starts. Repository queries go through a private specification that wraps an inline lambda.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using TaskManager.Application;
using TaskManager.Common.ReadModel;
using TaskManager.Infrastructure.Fulltext.Indexation.Contacts;
using TaskManager.Infrastructure.Fulltext.Indexation.Issues;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Client.Api.Fulltext.Indexation
{
    [Route("fulltext/indexes")]
    public class AllIndexesController
    {
        private readonly ICreateIssueFulltextIndexer _issuesIndexerFactory;
        private readonly IViewRepository<IssueDetailsView> _issuesRepository;

        private readonly ICreateContactsFulltextIndexer _contactsIndexerFactory;
        private readonly IViewRepository<CollaboratorViewItem> _collaboratorsRepository;
        private readonly IViewRepository<WorkgroupView> _workgroupsRepository;

        private readonly UserProfile _userProfile;

        public AllIndexesController(
            ICreateIssueFulltextIndexer issuesIndexerFactory,
            IViewRepository<IssueDetailsView> issuesRepository,
            ICreateContactsFulltextIndexer contactsIndexerFactory,
            IViewRepository<CollaboratorViewItem> collaboratorsRepository,
            IViewRepository<WorkgroupView> workgroupsRepository,
            UserProfile userProfile)
        {
            _issuesIndexerFactory = issuesIndexerFactory;
            _issuesRepository = issuesRepository;
            _contactsIndexerFactory = contactsIndexerFactory;
            _collaboratorsRepository = collaboratorsRepository;
            _workgroupsRepository = workgroupsRepository;
            _userProfile = userProfile;
        }

        [HttpPut("reindex")]
        public async Task Reindex()
        {
            // A predicate that is always true selects every issue view.
            var issues = _issuesRepository.GetMatching(
                new GenericViewSpecification<IssueDetailsView>(x => true));

            using (var issueIndexer = _issuesIndexerFactory.CreateForUser(_userProfile))
            {
                await issueIndexer.IndexAsync(issues);
            }

            // Only collaborators that are verified or are virtual users get indexed.
            var colloborators = _collaboratorsRepository.GetMatching(
                new GenericViewSpecification<CollaboratorViewItem>(x => x.IsVerified || x.IsVirtualUser));
            var workgroups = _workgroupsRepository.GetMatching(
                new GenericViewSpecification<WorkgroupView>(x => true));
                
            // Collaborators and workgroups go through one contacts indexer, written in that order
            // before it is disposed.
            using (var collaboratorsIndexer = _contactsIndexerFactory.CreateForUser(_userProfile))
            {
                await collaboratorsIndexer.IndexAsync(colloborators);
                await collaboratorsIndexer.IndexAsync(workgroups);
            }
        }

        /// <summary>
        /// Lets an inline lambda act as a view specification. It keeps the lambda both as an
        /// expression tree and as a delegate compiled once in the constructor, so a repository can
        /// use whichever form it needs.
        /// </summary>
        private class GenericViewSpecification<TView> : IViewSpecification<TView>
            where TView : class, IView
        {
            public GenericViewSpecification(Expression<Func<TView, bool>> expression)
            {
                Expression = expression;
                Filter = expression.Compile();
            }

            public Expression<Func<TView, bool>> Expression { get; }

            public Func<TView, bool> Filter { get; }
        }
    }
}
