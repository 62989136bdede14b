// Stand-in of the program's server: the one in-memory store every endpoint reads and writes.
// Take `lock (store.Sync)` around every read or write of its collections.
namespace MelroLix.Server;

public partial class Store
{
    public object Sync { get; } = new();

    /// <summary>How long an access token lives; ServerHost sets it from the AccessTokenMinutes setting.</summary>
    public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromMinutes(15);
    public TimeSpan RefreshTokenLifetime { get; set; } = TimeSpan.FromDays(30);
    public Func<DateTimeOffset> Clock { get; set; } = () => DateTimeOffset.Now;
    public DateTimeOffset Now => Clock();
    public DateOnly Today => DateOnly.FromDateTime(Clock().Date);

    public List<Company> Companies { get; } = new();
    public List<User> Users { get; } = new();
    public List<Shop> Shops { get; } = new();
    public List<Warehouse> Warehouses { get; } = new();
    public List<Employee> Employees { get; } = new();
    public List<Item> Items { get; } = new();
    public List<Supplier> Suppliers { get; } = new();
    public List<Customer> Customers { get; } = new();
    public List<Invoice> Invoices { get; } = new();
    public List<Payment> Payments { get; } = new();
    public List<Session> Sessions { get; } = new();

    private readonly Dictionary<string, int> counters = new();

    public Store()
    {
        Seed();
        // Each area seeds its own data in its own file (Store.<Area>.cs).
        // Shell
        SeedShell();

        // Customers
        SeedCustomers();

        // Sales
        SeedSales();

        // Finance: deductions
        SeedDeductions();

        // Finance: vouchers, late, cash, journal
        SeedFinance();

        // Inventory: stock, transfers, counts
        SeedStock();

        // Inventory: purchases and suppliers
        SeedPurchases();

        // Staff
        SeedStaff();

        // Shops and cameras
        SeedCameras();
    }

    /// <summary>Next number of a series ("invoice", "voucher", ...), for document numbers. Call under the lock.</summary>
    public int Next(string series) => counters[series] = counters.GetValueOrDefault(series) + 1;

    public Company? Company(Guid id) => Companies.FirstOrDefault(c => c.Id == id);
    public Shop? Shop(Guid? id) => Shops.FirstOrDefault(s => s.Id == id);
    public Warehouse? Warehouse(Guid? id) => Warehouses.FirstOrDefault(w => w.Id == id);
    public Employee? Employee(Guid? id) => Employees.FirstOrDefault(e => e.Id == id);
    public Item? Item(Guid id) => Items.FirstOrDefault(i => i.Id == id);
    public Customer? Customer(Guid id) => Customers.FirstOrDefault(c => c.Id == id);
    public Invoice? Invoice(Guid id) => Invoices.FirstOrDefault(i => i.Id == id);
    public Supplier? Supplier(Guid id) => Suppliers.FirstOrDefault(s => s.Id == id);
}
