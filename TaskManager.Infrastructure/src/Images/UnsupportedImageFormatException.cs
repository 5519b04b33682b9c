/*
 * Signals image data that cannot be read, with one fixed message.
 */
using System;

namespace TaskManager.Infrastructure.Images
{
  public class UnsupportedImageFormatException: Exception
  {
    public UnsupportedImageFormatException() : base("Image format is not supported or image data is corrupted")
    {
    }
  }
}
