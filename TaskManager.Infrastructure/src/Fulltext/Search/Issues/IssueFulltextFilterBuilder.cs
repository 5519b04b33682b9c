/*
 * Restricts issue searches to documents whose ownerUserId term equals the current user's id; the
 * query's own contents are not used.
 */
using Lucene.Net.Queries;
using Lucene.Net.Search;
using Lucene.Net.Index;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.ReadModel.Issues;

namespace TaskManager.Infrastructure.Fulltext.Search.Issues
{
    public class IssueFulltextFilterBuilder : IBuildFilter<IssuesFulltextQuery>
    {
        private readonly UserProfile _userProfile;

        public IssueFulltextFilterBuilder(UserProfile userProfile)
        {
            _userProfile = userProfile;
        }

        public Filter Build(IssuesFulltextQuery query)
        {
            var termFilter = new TermFilter(new Term("ownerUserId", _userProfile.UserId.Value));
            return termFilter;
        }
    }
}
