// Stand-in of the program's server: the shell's data (program releases, devices waiting for approval) and the customer
// figures the shell's endpoints compute from invoices and instalments.
using System.Security.Cryptography;
using System.Text;
using MelroLix.Contracts;

namespace MelroLix.Server;

/// <summary>One version of the desktop program the server offers, with its installer.</summary>
public class Release
{
    public string Version { get; set; } = "";
    public DateOnly Date { get; set; }
    public List<string> Notes { get; set; } = new();
    public byte[] Package { get; set; } = Array.Empty<byte>();
}

/// <summary>A computer that asked to use the program for a shop; a manager approves or rejects it.</summary>
public class DeviceRequest
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string DeviceName { get; set; } = "";
    public string RequestedBy { get; set; } = "";
    public Guid? ShopId { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    /// <summary>Pending, Approved or Rejected.</summary>
    public string State { get; set; } = "Pending";
}

public partial class Store
{
    public List<Release> Releases { get; } = new();
    public List<DeviceRequest> DeviceRequests { get; } = new();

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
        DeviceRequests.Add(new DeviceRequest
        {
            Id = SeedIds.Id(12, 1), CompanyId = SeedIds.Company1, DeviceName = "PC-ORAN-02", RequestedBy = "ليلى مرابط",
            ShopId = SeedIds.ShopOran, CreatedAt = Now.AddHours(-5),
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

    /// <summary>The customer's open instalments (of invoices not cancelled). Call under the lock.</summary>
    public IEnumerable<Installment> OpenInstallments(Guid customerId) =>
        Invoices.Where(i => i.CustomerId == customerId && !i.Cancelled).SelectMany(i => i.Installments).Where(x => x.Remaining > 0);

    public decimal Balance(Guid customerId) => OpenInstallments(customerId).Sum(x => x.Remaining);

    /// <summary>What fell due before today and is still unpaid.</summary>
    public decimal Overdue(Guid customerId) => OpenInstallments(customerId).Where(x => x.DueDate < Today).Sum(x => x.Remaining);

    public CustomerListItem ListItem(Customer c)
    {
        var overdue = Overdue(c.Id);
        return new CustomerListItem
        {
            Id = c.Id, FullName = c.FullName, AccountNo = c.AccountNo, Phone = c.Phone, EmployerName = c.EmployerName,
            AreaName = c.AreaName, Balance = Balance(c.Id), Overdue = overdue,
            Status = overdue > 0 ? "Late" : "Regular", StatusLabel = overdue > 0 ? "متأخر" : "منتظم",
        };
    }
}
