/*
 * Declares full-text indexing for two kinds of contact data, WorkgroupView and
 * CollaboratorViewItem. For each kind it offers synchronous and asynchronous Index overloads over
 * a sequence, a Delete over a sequence, and a separate delete-all call. The interface is
 * IDisposable, so whoever obtains an indexer must dispose it when finished.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TaskManager.Common.Fulltext;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Workgroups.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Contacts;

public interface IContactsFulltextIndexer : IFulltextIndexer, IDisposable
{
    void Index(IEnumerable<WorkgroupView> workgroups);

    Task IndexAsync(IEnumerable<WorkgroupView> workgroups);

    void Delete(IEnumerable<WorkgroupView> workgroups);

    void Index(IEnumerable<CollaboratorViewItem> collaborators);

    Task IndexAsync(IEnumerable<CollaboratorViewItem> collaborators);

    void DeleteAllCollaborators();

    void DeleteAllWorkgroups();

    void Delete(IEnumerable<CollaboratorViewItem> collaborators);
}
