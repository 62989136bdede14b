// Stand-in of the program's server: the shell's data (program releases).
using System.Security.Cryptography;
using System.Text;

namespace MelroLix.Server;

/// <summary>One version of the desktop program the server offers, with its installer.</summary>
public class Release
{
    public string Version { get; set; } = "";
    public DateOnly Date { get; set; }
    public List<string> Notes { get; set; } = new();
    public byte[] Package { get; set; } = Array.Empty<byte>();
}

public partial class Store
{
    public List<Release> Releases { get; } = new();

    private void SeedShell()
    {
        Releases.Add(NewRelease("1.0.0", Today.AddMonths(-2), "أول إصدار للبرنامج على سطح المكتب.", "البحث السريع عن العملاء من أعلى الشاشة."));
        Releases.Add(NewRelease("1.1.0", Today.AddDays(-3), "لوحة القيادة تعرض نسبة التحصيل لآخر 6 أشهر.", "طباعة كشف حساب المورد."));
        // Sets the shops' rules but not their cameras: the shop settings screen.
        Users.Add(new User
        {
            Id = SeedIds.Id(4, 3), Username = "manager", Password = "manager123", FullName = "نادية بوزيد", Role = "Manager",
            CompanyIds = { SeedIds.Company1 }, DefaultCompanyId = SeedIds.Company1, EmployeeId = SeedIds.Id(5, 5),
            Permissions = { "dashboard.view", "customers.view", "customers.approve", "orders.approve", "settings.manage", "scope.all_shops" }
        });
    }

    /// <summary>A release whose installer is a stand-in file of about 300 KB, made from its version.</summary>
    public static Release NewRelease(string version, DateOnly date, params string[] notes)
    {
        var line = Encoding.UTF8.GetBytes($"MelroLix {version} installer (stand-in)\n");
        var package = new byte[300 * 1024];
        for (var i = 0; i < package.Length; i++) package[i] = line[i % line.Length];
        return new Release { Version = version, Date = date, Notes = notes.ToList(), Package = package };
    }

    public static string Sha256(byte[] data) => Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();
}
