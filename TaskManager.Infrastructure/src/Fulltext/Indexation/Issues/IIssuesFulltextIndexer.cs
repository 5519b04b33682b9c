/*
 * Declares a disposable indexer for IssueDetailsView items. It indexes a sequence either
 * synchronously or asynchronously, deletes a given sequence, and offers a parameterless DeleteAll.
 * Callers own each instance and must dispose it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TaskManager.Common.Fulltext;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Infrastructure.Fulltext.Indexation.Issues
{
    public interface IIssuesFulltextIndexer : IFulltextIndexer, IDisposable
    {
        void Index(IEnumerable<IssueDetailsView> entities);

        Task IndexAsync(IEnumerable<IssueDetailsView> issues);

        void Delete(IEnumerable<IssueDetailsView> entities);

        void DeleteAll();
    }
}
