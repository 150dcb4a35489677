using SkiaSharp;
using TyckTill.Interfaces;

namespace MauiTyckTillApp;

public class ImageUtil : IImageUtil
{
    /// <summary>
    /// Scales the image down to fit the limits, keeping its aspect; one within them is returned as it is. A
    /// .png source stays PNG, anything else becomes JPEG.
    /// </summary>
    public Task<byte[]> ResizeImageIfAboveLimits(byte[] imageData, float maxWidth, float maxHeight, string sourceImageFullPath)
    {
        using var original = SKBitmap.Decode(imageData);
        if (original.Width <= maxWidth && original.Height <= maxHeight)
            return Task.FromResult(imageData);

        var scale = Math.Min(maxWidth / original.Width, maxHeight / original.Height);
        var size = new SKImageInfo(Math.Max(1, (int)(original.Width * scale)), Math.Max(1, (int)(original.Height * scale)));
        using var resized = original.Resize(size, new SKSamplingOptions(SKCubicResampler.Mitchell));
        var format = string.Equals(Path.GetExtension(sourceImageFullPath), ".png", StringComparison.OrdinalIgnoreCase)
            ? SKEncodedImageFormat.Png
            : SKEncodedImageFormat.Jpeg;
        using var encoded = resized.Encode(format, 90);
        return Task.FromResult(encoded.ToArray());
    }
}
