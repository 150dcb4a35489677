/*
 * Async contract taking image bytes, width and height limits and the source path, returning image
 * bytes.
 */
using TyckTill.Services;
using System.Threading.Tasks;

namespace TyckTill.Interfaces
{
  public interface IImageUtil
  {
    Task<byte[]> ResizeImageIfAboveLimits(byte[] imageData, float maxWidth, float maxHeight, string sourceImageFullPath);
  }
}
