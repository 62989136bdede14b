using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MelroLix.Desktop.ViewModels;

/// <summary>Opens downloaded bytes with the system viewer, through a temporary file.</summary>
public static class TempFiles
{
    /// <summary>
    /// The name comes without an extension, so it is taken from the file's first bytes; the viewer
    /// needs it to know the kind.
    /// </summary>
    public static void Open(byte[] bytes, string baseName)
    {
        var dir = Path.Combine(Path.GetTempPath(), "MelroLix-Docs");
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, baseName + Extension(bytes));
        File.WriteAllBytes(path, bytes);
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }

    private static readonly HashSet<string> ViewerExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".png", ".jpg", ".jpeg", ".webp", ".gif", ".bmp", ".tif", ".tiff", ".txt", ".csv", ".docx", ".xlsx"
    };

    /// <summary>
    /// An uploaded name's extension is kept only for the document kinds a viewer opens; any other
    /// becomes ".bin", so a downloaded file never runs as a program.
    /// </summary>
    public static string ViewerExtension(string fileName)
    {
        var ext = Path.GetExtension(fileName);
        return ViewerExtensions.Contains(ext) ? ext : ".bin";
    }

    private static string Extension(byte[] b)
    {
        bool Starts(params byte[] sig) => b.Length >= sig.Length && b.AsSpan(0, sig.Length).SequenceEqual(sig);
        if (Starts(0xFF, 0xD8, 0xFF)) return ".jpg";
        if (Starts(0x89, 0x50, 0x4E, 0x47)) return ".png";
        if (Starts(0x25, 0x50, 0x44, 0x46)) return ".pdf";                 // %PDF
        if (Starts(0x47, 0x49, 0x46, 0x38)) return ".gif";                 // GIF8
        if (Starts(0x42, 0x4D)) return ".bmp";                             // BM
        if (Starts(0x52, 0x49, 0x46, 0x46) && b.Length >= 12 && b[8] == 0x57 && b[9] == 0x45 && b[10] == 0x42 && b[11] == 0x50)
            return ".webp";                                                 // RIFF....WEBP
        return ".bin";
    }
}
