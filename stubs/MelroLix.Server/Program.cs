// Stand-in of the program's server: `dotnet run` (or the built dll) serves on http://127.0.0.1:5080 unless --urls says otherwise.
namespace MelroLix.Server;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var app = ServerHost.Build(args);
        await app.StartAsync();
        Console.WriteLine($"MelroLix stand-in server listening on {app.BaseUrl()}");
        await app.WaitForShutdownAsync();
    }
}
