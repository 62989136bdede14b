// Stand-in of the program's server: the small seed the store starts with. Ids are fixed (SeedIds) so tests can name them;
// dates count from today so instalments fall due, late and paid as time goes.
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class SeedIds
{
    /// <summary>Readable fixed ids: kind in the first group, number in the last (00000002-…-000000000001 = shop 1).</summary>
    public static Guid Id(int kind, int n) => Guid.Parse($"{kind:x8}-0000-0000-0000-{n:x12}");

    public static readonly Guid Company1 = Id(1, 1), Company2 = Id(1, 2);
    public static readonly Guid ShopAlger = Id(2, 1), ShopOran = Id(2, 2), ShopConstantine = Id(2, 3);
    public static readonly Guid WarehouseMain = Id(3, 1), WarehouseAlger = Id(3, 2), WarehouseOran = Id(3, 3), WarehouseConstantine = Id(3, 4);
    public static readonly Guid Admin = Id(4, 1), Seller = Id(4, 2);
}

public partial class Store
{
    /// <summary>Every permission key the program checks.</summary>
    public static readonly string[] AllPermissions =
    {
        "dashboard.view", "customers.view", "customers.edit", "customers.approve", "orders.create", "orders.approve",
        "aftersale.request", "deductions.manage", "vouchers.manage", "vouchers.approve", "followup.manage", "settings.manage",
        "payments.create", "inventory.manage", "purchases.manage", "journals.manage", "periods.close", "employees.view",
        "advances.manage", "requests.approve", "performance.view", "watch.prices", "shops.setup", "scope.all_shops", "videos.view",
    };

    private void Seed()
    {
        var c1 = SeedIds.Company1; var c2 = SeedIds.Company2;
        Companies.Add(new Company { Id = c1, Code = "001", Name = "ميلروليكس للبيع بالتقسيط" });
        Companies.Add(new Company { Id = c2, Code = "002", Name = "ميلروليكس للأجهزة المنزلية" });

        Warehouses.Add(new Warehouse { Id = SeedIds.WarehouseMain, CompanyId = c1, Code = "W01", Name = "المستودع المركزي" });
        Warehouses.Add(new Warehouse { Id = SeedIds.WarehouseAlger, CompanyId = c1, Code = "W02", Name = "مخزن متجر الجزائر", ShopId = SeedIds.ShopAlger });
        Warehouses.Add(new Warehouse { Id = SeedIds.WarehouseOran, CompanyId = c1, Code = "W03", Name = "مخزن متجر وهران", ShopId = SeedIds.ShopOran });
        Warehouses.Add(new Warehouse { Id = SeedIds.WarehouseConstantine, CompanyId = c2, Code = "W01", Name = "مستودع قسنطينة", ShopId = SeedIds.ShopConstantine });

        Shops.Add(new Shop { Id = SeedIds.ShopAlger, CompanyId = c1, Code = "S01", Name = "متجر الجزائر الوسطى", Wilaya = "الجزائر", WarehouseId = SeedIds.WarehouseAlger });
        Shops.Add(new Shop { Id = SeedIds.ShopOran, CompanyId = c1, Code = "S02", Name = "متجر وهران", Wilaya = "وهران", WarehouseId = SeedIds.WarehouseOran, AllowOrderWithoutStatement = true });
        Shops.Add(new Shop { Id = SeedIds.ShopConstantine, CompanyId = c2, Code = "S01", Name = "متجر قسنطينة", Wilaya = "قسنطينة", WarehouseId = SeedIds.WarehouseConstantine });

        Employees.Add(new Employee { Id = SeedIds.Id(5, 1), CompanyId = c1, FullName = "كريم بن علي", JobTitle = "المدير العام", Role = "Admin", Phone = "0550 11 22 33", Salary = 120000, LeaveBalance = 24 });
        Employees.Add(new Employee { Id = SeedIds.Id(5, 2), CompanyId = c1, FullName = "سمير حداد", JobTitle = "بائع", Role = "Seller", Phone = "0661 44 55 66", ShopId = SeedIds.ShopAlger, Salary = 45000, LeaveBalance = 12 });
        Employees.Add(new Employee { Id = SeedIds.Id(5, 3), CompanyId = c1, FullName = "ليلى مرابط", JobTitle = "بائعة", Role = "Seller", Phone = "0770 12 34 56", ShopId = SeedIds.ShopOran, Salary = 45000, LeaveBalance = 9.5m });
        Employees.Add(new Employee { Id = SeedIds.Id(5, 4), CompanyId = c1, FullName = "يوسف زروقي", JobTitle = "أمين مخزن", Role = "Storekeeper", Phone = "0555 98 76 54", WarehouseId = SeedIds.WarehouseMain, Salary = 50000, LeaveBalance = 18, ShiftStart = "07:30", ShiftEnd = "15:30" });
        Employees.Add(new Employee { Id = SeedIds.Id(5, 5), CompanyId = c1, FullName = "نادية بوزيد", JobTitle = "محاسبة", Role = "Accountant", Phone = "0660 21 43 65", Salary = 70000, LeaveBalance = 15 });
        Employees.Add(new Employee { Id = SeedIds.Id(5, 6), CompanyId = c2, FullName = "رشيد قاسمي", JobTitle = "بائع", Role = "Seller", Phone = "0771 65 43 21", ShopId = SeedIds.ShopConstantine, Salary = 42000, LeaveBalance = 6 });

        Users.Add(new User
        {
            Id = SeedIds.Admin, Username = "admin", Password = "admin123", FullName = "كريم بن علي", Role = "Admin",
            CompanyIds = { c1, c2 }, DefaultCompanyId = c1, EmployeeId = SeedIds.Id(5, 1), Permissions = AllPermissions.ToList()
        });
        Users.Add(new User
        {
            Id = SeedIds.Seller, Username = "seller", Password = "seller123", FullName = "سمير حداد", Role = "Seller",
            CompanyIds = { c1 }, DefaultCompanyId = c1, ShopId = SeedIds.ShopAlger, EmployeeId = SeedIds.Id(5, 2),
            Permissions = { "customers.view", "customers.edit", "orders.create", "payments.create", "aftersale.request" }
        });

        var fridge = AddItem(1, c1, "FR-350", "ثلاجة 350 لتر", "تبريد", 62000, 75000, (SeedIds.WarehouseMain, 12), (SeedIds.WarehouseAlger, 3), (SeedIds.WarehouseOran, 2));
        var washer = AddItem(2, c1, "WM-8", "غسالة أوتوماتيكية 8 كغ", "غسيل", 48000, 58000, (SeedIds.WarehouseMain, 8), (SeedIds.WarehouseAlger, 2));
        var tv = AddItem(3, c1, "TV-55", "تلفاز 55 بوصة", "تلفاز", 70000, 86000, (SeedIds.WarehouseMain, 5), (SeedIds.WarehouseOran, 1));
        var ac = AddItem(4, c1, "AC-12", "مكيف 12000 وحدة", "تبريد", 52000, 64000, (SeedIds.WarehouseMain, 10), (SeedIds.WarehouseAlger, 4), (SeedIds.WarehouseOran, 4));
        AddItem(5, c1, "CK-4", "طباخة 4 شعلات", "مطبخ", 30000, 37000, (SeedIds.WarehouseMain, 6));
        var freezer = AddItem(6, c2, "FZ-250", "مجمد 250 لتر", "تبريد", 45000, 55000, (SeedIds.WarehouseConstantine, 4));
        AddItem(7, c2, "MW-25", "فرن ميكروويف 25 لتر", "مطبخ", 14000, 18000, (SeedIds.WarehouseConstantine, 9));

        Suppliers.Add(new Supplier { Id = SeedIds.Id(7, 1), CompanyId = c1, Code = "F01", Name = "شركة الأطلس للتوزيع", Phone = "023 45 67 89", Address = "الرويبة، الجزائر", Balance = 350000 });
        Suppliers.Add(new Supplier { Id = SeedIds.Id(7, 2), CompanyId = c1, Code = "F02", Name = "مؤسسة النور للإلكترونيات", Phone = "041 23 45 67", Address = "وهران", Balance = 0 });
        Suppliers.Add(new Supplier { Id = SeedIds.Id(7, 3), CompanyId = c2, Code = "F01", Name = "مؤسسة الشرق للأجهزة", Phone = "031 98 76 54", Address = "قسنطينة", Balance = 120000 });

        var today = Today;
        // Pays on time: 6 of 12 instalments paid; this month's comes with this month's deduction file.
        var c = AddCustomer(1, c1, "محمد الأمين بلقاسم", "0550 12 34 56", "مديرية التربية", "باب الزوار", SeedIds.ShopAlger, today.AddMonths(-14));
        Sell(c, today.AddMonths(-7), 12, new[] { fridge, washer }, paid: 6);
        // Late: 3 of 10 paid, the fourth half paid, then nothing.
        c = AddCustomer(2, c1, "فاطمة الزهراء سعيدي", "0661 98 76 54", "المستشفى الجامعي مصطفى باشا", "سيدي امحمد", SeedIds.ShopAlger, today.AddMonths(-11));
        Sell(c, today.AddMonths(-8), 10, new[] { tv }, paid: 3, partial: 4000);
        // Completed one invoice, pays a second one on time.
        c = AddCustomer(3, c1, "عبد القادر مولاي", "0770 55 44 33", "سونلغاز", "السانية", SeedIds.ShopOran, today.AddMonths(-26));
        Sell(c, today.AddMonths(-25), 6, new[] { ac }, paid: 6);
        Sell(c, today.AddMonths(-2), 18, new[] { fridge }, paid: 1);
        // New file waiting for review, nothing sold yet.
        c = AddCustomer(4, c1, "خديجة براهيمي", "0555 22 33 44", "بلدية بئر مراد رايس", "بئر مراد رايس", SeedIds.ShopAlger, today.AddDays(-2));
        c.Review = "Pending";
        c = AddCustomer(5, c2, "إسماعيل بوعزة", "0662 10 20 30", "مديرية الصحة", "الخروب", SeedIds.ShopConstantine, today.AddMonths(-5));
        Sell(c, today.AddMonths(-4), 12, new[] { freezer }, paid: 3);
    }

    private Item AddItem(int n, Guid company, string code, string name, string category, decimal cost, decimal cash, params (Guid Warehouse, int Qty)[] stock)
    {
        var item = new Item { Id = SeedIds.Id(6, n), CompanyId = company, Code = code, Name = name, Category = category, Cost = cost, CashPrice = cash,
            TracksSerial = category != "مطبخ" };
        // Instalment prices: 2% a month over the cash price, rounded to 100 DA.
        foreach (var months in new[] { 6, 10, 12, 18, 24 })
            item.Prices.Add(new PriceDto { Months = months, Price = Math.Round(cash * (1 + 0.02m * months) / 100) * 100 });
        foreach (var (w, qty) in stock) item.Stock[w] = qty;
        Items.Add(item);
        return item;
    }

    private Customer AddCustomer(int n, Guid company, string name, string phone, string employer, string area, Guid shop, DateOnly since)
    {
        var c = new Customer
        {
            Id = SeedIds.Id(8, n), CompanyId = company, AccountNo = $"{Next("account." + company) + 10000}", FullName = name, Phone = phone,
            NationalId = $"1099{n:D14}", Address = area, EmployerName = employer, AreaName = area, ShopId = shop,
            DeductionAccountNumber = $"00799999{n:D10}", CreatedAt = new DateTimeOffset(since.ToDateTime(new TimeOnly(10, 0))), CreatedBy = "كريم بن علي"
        };
        Customers.Add(c);
        return c;
    }

    /// <summary>An instalment sale of one of each item at its price for that many months; the first `paid` instalments
    /// are paid by salary deduction on their due date, the next one `partial`.</summary>
    private void Sell(Customer c, DateOnly date, int months, Item[] items, int paid, decimal partial = 0)
    {
        var n = Next("invoice");
        var inv = new Invoice
        {
            Id = SeedIds.Id(9, n), CompanyId = c.CompanyId, CustomerId = c.Id, ShopId = c.ShopId, No = $"F{date.Year}-{n:D4}",
            Date = date, Plan = "Ccp", Months = months
        };
        foreach (var item in items)
            inv.Lines.Add(new InvoiceLine
            {
                Id = SeedIds.Id(10, Next("line")), ItemId = item.Id, ItemName = item.Name,
                UnitPrice = item.Prices.First(p => p.Months == months).Price, Serial = item.TracksSerial ? $"{item.Code}-{date:yyMM}{n:D3}" : null
            });
        var monthly = Math.Round((inv.Total - inv.DownPayment) / months);
        for (var i = 1; i <= months; i++)
        {
            // The last instalment takes the rounding difference.
            var amount = i < months ? monthly : inv.Total - inv.DownPayment - monthly * (months - 1);
            var ins = new Installment { Seq = i, DueDate = date.AddMonths(i), Amount = amount };
            ins.Paid = i <= paid ? amount : i == paid + 1 ? Math.Min(partial, amount) : 0;
            inv.Installments.Add(ins);
            if (ins.Paid > 0)
                Payments.Add(new Payment
                {
                    Id = SeedIds.Id(11, Next("payment")), CompanyId = c.CompanyId, CustomerId = c.Id, InvoiceId = inv.Id,
                    Date = ins.DueDate, Amount = ins.Paid, Source = "Deduction"
                });
        }
        Invoices.Add(inv);
    }
}
