/*
 * Declares a disposable multipart body that copies itself asynchronously into a target Stream; the
 * cancellation token is optional and defaults to none.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.Http.Multipart;

public interface IMultipart : IDisposable
{
    Task CopyToAsync(Stream stream, CancellationToken cancellationToken = default);
}
