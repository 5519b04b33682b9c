/*
 * Takes an image stream and returns the cropped image as a Stream.
 */
namespace TaskManager.Infrastructure.Avatars;

public interface ICropAvatarImage
{
    Stream Crop(Stream imageStream);
}
