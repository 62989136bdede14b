using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MelroLix.Contracts;

namespace MelroLix.Desktop.Services;

/// <summary>
/// Video clips on this computer: fetched from the server into a temporary file, then played by
/// the system player.
/// </summary>
public static class ClipFiles
{
    /// <summary>The clip's file in the temp folder, downloaded unless already there (or refresh asks again).</summary>
    public static async Task<string> FetchAsync(ApiClient api, VideoClipDto clip, bool refresh)
    {
        var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"melrolix-clip-{clip.Id:N}.mp4");
        if (refresh || !System.IO.File.Exists(path))
            await System.IO.File.WriteAllBytesAsync(path, await api.GetBytesAsync($"api/videos/{clip.Id}/file"));
        return path;
    }

    public static void Open(string path) =>
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
}
