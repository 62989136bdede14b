using System;
using System.IO;
using System.Text.Json;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.Services
{
    public class AppSettings
    {
        /// <summary>Always the hosted server — staff do not need to know what an IP address is.</summary>
        public const string DefaultServerUrl = "https://server.example";

        /// <summary>
        /// A value saved in the settings file overrides this default on load.
        /// </summary>
        public string ServerUrl { get; set; } = DefaultServerUrl;
        /// <summary>The map's tiles and place search ({MapUrl}/tiles/z/x/y.png, {MapUrl}/search?q=); blank: the
        /// server's own (api/maps).</summary>
        public string? MapUrl { get; set; }
        public string MapBase() => string.IsNullOrWhiteSpace(MapUrl) ? ServerUrl.TrimEnd('/') + "/api/maps" : MapUrl.TrimEnd('/');
        public string? LastUsername { get; set; }
        public Guid? LastCompanyId { get; set; }

        /// <summary>
        /// Stored in the per-user application data folder, under an "MelroLix" subfolder.
        /// </summary>
        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MelroLix", "settings.json");

        public static AppSettings Load()
        {
            try
            {
                // A missing file, malformed JSON or a literal null all yield defaults. Names are
                // read camelCase through ApiClient.Json.
                if (File.Exists(FilePath))
                    return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath), ApiClient.Json) ?? new AppSettings();
            }
            catch
            {
                // Corrupt settings file — start fresh.
            }
            return new AppSettings();
        }

        public void Save()
        {
            try
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(this, ApiClient.Json));
            }
            catch
            {
                // Non-fatal: app keeps running without persisted preferences.
            }
        }
    }
}
