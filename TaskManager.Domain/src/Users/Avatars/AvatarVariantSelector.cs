/*
 * Picks a stable avatar variant from the user id. It hashes the UTF-8 id with MD5, reads the first
 * 8 bytes as a big-endian signed 64-bit number, and then takes the absolute value mod 15, plus 1,
 * giving a number from 1 to 15. Virtual users get "_v" appended, so a name looks like "7_v".
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TaskManager.Common;

namespace TaskManager.Domain.Users.Avatars;

public class AvatarVariantSelector : ISelectAvatarVariant
{
    private const int VariantsCount = 15;

    public AvatarVariant Select(Id<User> userId, bool isVirtual)
    {
        var hashAlgorithm = MD5.HashData(Encoding.UTF8.GetBytes(userId.Value));
        var bytes = hashAlgorithm.Take(8).ToArray();
        // Reversing the bytes on little-endian machines makes the same id give the same variant on
        // any platform.
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        var variant = Math.Abs(BitConverter.ToInt64(bytes)) % VariantsCount + 1;
        var postfix = isVirtual ? "_v" : "";
        var name = $"{variant}{postfix}";
        return new AvatarVariant(name);
    }
}
