/*
 * Builds the Lucene filter that limits contact searches to the current user's own unconverted
 * contacts, optionally narrowed to real users and to collaborators. Every clause is added as MUST,
 * so a document passes only when all added term filters match.
 */
using Lucene.Net.Queries;
using Lucene.Net.Search;
using Lucene.Net.Index;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.ReadModel.Contacts;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.Fulltext.Search.Contacts
{
    public class ContactsFulltextFilterBuilder : IBuildFilter<ContactsFulltextQuery>
    {
        private readonly UserProfile _userProfile;

        public ContactsFulltextFilterBuilder(UserProfile userProfile)
        {
            _userProfile = userProfile;
        }

        public Filter Build(ContactsFulltextQuery query)
        {
            var compositeFilter = new BooleanFilter();

            Id<User> userId = _userProfile.UserId;
            var ownerUserFilter = new TermFilter(new Term("ownerUserId", userId.Value));
            compositeFilter.Add(ownerUserFilter, Occur.MUST);
            // Booleans are compared as the text bool.ToString gives, "False", so the index must
            // store the same capitalised form for isConverted and isVirtualUser.
            var convertedContactsFilter = new TermFilter(new Term("isConverted", false.ToString()));
            compositeFilter.Add(convertedContactsFilter, Occur.MUST);

            // Both flags may be set together, and each adds one more required term.
            if (query.OnlyRealUsers)
            {
                var onlyRealUserFilter = new TermFilter(new Term("isVirtualUser", false.ToString()));
                compositeFilter.Add(onlyRealUserFilter, Occur.MUST);
            }

            if (query.OnlyCollaborators)
            {
                var onlyCollaboratorFilter = new TermFilter(new Term("type", "collaborator"));
                compositeFilter.Add(onlyCollaboratorFilter, Occur.MUST);
            }

            return compositeFilter;
        }
    }
}
