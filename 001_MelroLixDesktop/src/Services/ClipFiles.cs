using System;
using System.Diagnostics;
using System.Threading.Tasks;
using MelroLix.Contracts;

namespace MelroLix.Desktop.Services;

/// <summary>
/// Video clips on this computer: fetched from the server into a temporary file, then played by
/// the system player. The fetch comes with the customers issue.
/// </summary>
public static class ClipFiles
{
    public static Task<string> FetchAsync(ApiClient api, VideoClipDto clip, bool refresh)
        => throw new NotImplementedException();

    public static void Open(string path) =>
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
}
