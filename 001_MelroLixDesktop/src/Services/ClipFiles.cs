using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using MelroLix.Contracts;

namespace MelroLix.Desktop.Services;

/// <summary>
/// Video clips on this computer: fetched from the server into a temporary file, then played by
/// the system player.
/// </summary>
public static class ClipFiles
{
    /// <summary>The clip's file in the temp folder, downloaded when missing or when refresh is asked.</summary>
    public static async Task<string> FetchAsync(ApiClient api, VideoClipDto clip, bool refresh)
    {
        var dir = Path.Combine(Path.GetTempPath(), "MelroLix-Clips");
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, $"{clip.Id:N}.mp4");
        if (refresh || !File.Exists(path))
            await File.WriteAllBytesAsync(path, await api.GetBytesAsync($"api/videos/{clip.Id}/file"));
        return path;
    }

    public static void Open(string path) =>
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
}
