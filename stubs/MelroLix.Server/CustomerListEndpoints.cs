// Stand-in of the program's server: the customers list (a page of customers, filtered by name, phone or account number).
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class CustomerListEndpoints
{
    public static RouteGroupBuilder MapCustomerList(this RouteGroupBuilder api)
    {
        api.MapGet("customers", (Session s, Store store, int? page, int? pageSize, string? q) =>
        {
            var size = Math.Clamp(pageSize ?? 30, 1, 200);
            var n = Math.Max(page ?? 1, 1);
            var text = (q ?? "").Trim();
            var digits = text.Replace(" ", "");
            lock (store.Sync)
            {
                var found = store.Customers.Where(c => c.CompanyId == s.CompanyId && (text == ""
                        || c.FullName.Contains(text, StringComparison.OrdinalIgnoreCase)
                        || (digits != "" && (c.Phone ?? "").Replace(" ", "").Contains(digits))
                        || c.AccountNo.Contains(text)))
                    .OrderBy(c => c.FullName).ToList();
                return new PagedResult<CustomerListItem>
                {
                    Total = found.Count,
                    Items = found.Skip((n - 1) * size).Take(size).Select(c =>
                    {
                        var f = CustomerEndpoints.File(store, c);
                        return new CustomerListItem
                        {
                            Id = c.Id, FullName = c.FullName, AccountNo = c.AccountNo, Phone = c.Phone, EmployerName = c.EmployerName,
                            AreaName = c.AreaName, Status = f.Status, StatusLabel = f.StatusLabel, Balance = f.Balance, Overdue = f.Overdue,
                        };
                    }).ToList(),
                };
            }
        });
        return api;
    }
}
