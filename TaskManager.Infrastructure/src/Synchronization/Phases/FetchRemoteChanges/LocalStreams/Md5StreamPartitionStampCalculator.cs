/*
 * Hashes a partition's stream heads with MD5: each head adds the UTF-16 bytes of its stream key
 * value and then of its version's decimal text, and Stamp finishes the hash.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams
{
    public class Md5StreamPartitionStampCalculator : ICalculateStreamHeadPartitionStamp
    {
        private readonly MD5 _md5;

        public Md5StreamPartitionStampCalculator()
        {
            _md5 = MD5.Create();
        }

        public void AppendStreamHead(StreamHead streamHead)
        {
            var buffer = Encoding.Unicode.GetBytes(streamHead.StreamKey.Value);
            _md5.TransformBlock(buffer, 0, buffer.Length, null, 0);

            buffer = Encoding.Unicode.GetBytes(streamHead.Version.ToString());
            _md5.TransformBlock(buffer, 0, buffer.Length, null, 0);
        }

        /// <summary>
        /// Finishes the hash with an empty final block and renders the 16 hash bytes as 32
        /// lowercase hex characters; all heads must be appended before it is read.
        /// </summary>
        public string Stamp
        {
            get
            {
                _md5.TransformFinalBlock(new byte[0], 0, 0);
                return string.Concat(_md5.Hash.Select(x => x.ToString("x2")));
            }
        }

        public void Dispose()
        {
            _md5.Dispose();
        }
    }
}
