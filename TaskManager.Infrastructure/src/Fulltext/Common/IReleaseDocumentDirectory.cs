/*
 * Declares an asynchronous, argument-free release of a document directory, returning a Task to
 * await.
 */
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.Fulltext.Common;

public interface IReleaseDocumentDirectory
{
    Task Release();
}
