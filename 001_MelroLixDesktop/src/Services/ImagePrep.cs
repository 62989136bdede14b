using System;
using System.IO;
using Avalonia;
using Avalonia.Media.Imaging;

namespace MelroLix.Desktop.Services;

/// Large photos of paper documents are too heavy to upload as they are. The paper's text
/// still has to be readable, so we resize to ~2200 px on the long side and re-encode as PNG
/// before upload. PDFs, small files and other formats pass through untouched.
public static class ImagePrep
{
    private const long Limit = 4_500_000;
    private const int LongSide = 2200;

    public static (string Name, byte[] Bytes) Fit(string name, byte[] bytes)
    {
        var ext = Path.GetExtension(name).ToLowerInvariant();
        // Only jpg, jpeg, png and webp files over 4.5 MB are reworked.
        if (ext == ".pdf" || bytes.Length <= Limit || ext != ".jpg" && ext != ".jpeg" && ext != ".png" && ext != ".webp")
            return (name, bytes);

        try
        {
            using var src = new Bitmap(new MemoryStream(bytes));
            // The scale is capped at 1, so nothing is enlarged. For example, 4400×3300 gives 0.5,
            // which is 2200×1650.
            double scale = Math.Min(1, LongSide / (double)Math.Max(src.PixelSize.Width, src.PixelSize.Height));
            // There are up to four tries, each at 80% of the previous scale. If every try is still
            // too big, or decoding fails, the original is returned unchanged.
            for (var attempt = 0; attempt < 4; attempt++)
            {
                var size = new PixelSize(Math.Max(1, (int)(src.PixelSize.Width * scale)),
                                         Math.Max(1, (int)(src.PixelSize.Height * scale)));
                using var small = src.CreateScaledBitmap(size, BitmapInterpolationMode.HighQuality);
                using var ms = new MemoryStream();
                small.Save(ms);
                // The re-encoded bytes are PNG, so the name's extension changes with them.
                if (ms.Length <= Limit) return (Path.ChangeExtension(name, ".png"), ms.ToArray());
                scale *= 0.8;
            }
        }
        catch { }
        return (name, bytes);
    }
}
