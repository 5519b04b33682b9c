/*
 * File result that adds an MD5-based ETag when the stream is seekable. It answers 304 Not Modified
 * when the request's If-None-Match equals that tag. The hash reads the whole stream in pooled 4
 * MiB chunks, then resets the position to 0 so the base FileStreamResult sends the file from its
 * start. Non-seekable streams are sent without an ETag.
 */
using System.Buffers;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace TaskManager.Infrastructure.Mvc.Cache
{
    public class EtagFileStreamResult : FileStreamResult
    {
        public EtagFileStreamResult(Stream fileStream, string contentType) : base(fileStream, contentType)
        {
        }

        public EtagFileStreamResult(Stream fileStream, MediaTypeHeaderValue contentType) : base(fileStream, contentType)
        {
        }

        public override async Task ExecuteResultAsync(ActionContext context)
        {
            var request  = context.HttpContext.Request;
            var response = context.HttpContext.Response;

            if (FileStream.CanSeek)
            {
                var etag = await CalculateFileEtagAsync();

                // The header's values are compared as one string by ordinal comparison, so only an
                // identical quoted tag matches; a list of tags or a weak W/ tag does not.
                if (request.Headers.TryGetValue(HeaderNames.IfNoneMatch, out StringValues ifNoneMatch) && etag.Equals(ifNoneMatch, System.StringComparison.Ordinal))
                {
                    response.StatusCode = StatusCodes.Status304NotModified;
                    return;
                }

                response.Headers[HeaderNames.ETag] = etag;
            }

            await base.ExecuteResultAsync(context);
        }

        private async Task<string> CalculateFileEtagAsync()
        {
            const int bufferSize = 4 * 1024 * 1024;

            var buffer = ArrayPool<byte>.Shared.Rent(bufferSize);

            try
            {
                // Rewinds first so the hash covers the whole file, wherever the stream was left.
                FileStream.Position = 0;

                using (var md5 = MD5.Create())
                {
                    int read;
                    while ((read = await FileStream.ReadAsync(buffer, 0, bufferSize)) > 0)
                    {
                        md5.TransformBlock(buffer, 0, read, null, 0);
                    }
                    
                    // Finishing with an empty final block completes the digest; md5.Hash is only
                    // available after this call.
                    md5.TransformFinalBlock(buffer, 0, 0);

                    // The 16 hash bytes become 32 lowercase hex characters, wrapped in double
                    // quotes as the ETag header format requires.
                    return $"\"{string.Concat(md5.Hash.Select(x => x.ToString("x2")))}\"";
                }
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(buffer, false);
                // Rewinds again so the base result streams the file from the start.
                FileStream.Position = 0;
            }
        }
    }
}
