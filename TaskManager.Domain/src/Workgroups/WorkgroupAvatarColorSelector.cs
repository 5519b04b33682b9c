/*
 * Picks a stable avatar color for a workgroup id. It hashes the id's UTF-8 text with MD5 and reads
 * the first 8 bytes big-endian as a signed long. The absolute value modulo 8 then indexes the
 * color list.
 */
using System.Security.Cryptography;
using System.Text;
using TaskManager.Common;

namespace TaskManager.Domain.Workgroups;

public class WorkgroupAvatarColorSelector
{
    private static readonly string[] _availableAvatarColors =
    [
        "yellow", "green", "teal", "aqua", "cornflower", "purple", "pink", "rose"
    ];
    
    public static string Select(Id<Workgroup> workgroupId)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(workgroupId));
        byte[] hashTake64Bits = hash.Take(64 / 8).ToArray();
        
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(hashTake64Bits);
        }

        long bucket = Math.Abs(BitConverter.ToInt64(hashTake64Bits)) % _availableAvatarColors.Length;

        return _availableAvatarColors[bucket];
    }
}
