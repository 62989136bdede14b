// Stand-in of the program's server: the company's setup bundle (shops, sale settings, agreements, lookups, postal accounts).
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class SetupEndpoints
{
    public static RouteGroupBuilder MapSetup(this RouteGroupBuilder api)
    {
        api.MapGet("setup", (Session s, Store store) =>
        {
            lock (store.Sync)
                return new SetupBundle
                {
                    Shops = store.Shops.Where(x => x.CompanyId == s.CompanyId)
                        .Select(x => new ShopDto { Id = x.Id, Name = x.Name, Code = x.Code, Wilaya = x.Wilaya, AllowOrderWithoutStatement = x.AllowOrderWithoutStatement }).ToList(),
                    Sale = store.Settings(s.CompanyId),
                    Agreements = store.Agreements.Where(a => a.CompanyId == s.CompanyId && a.IsActive)
                        .Select(a => new AgreementOption { Id = a.Id, Name = a.Name, ShopIds = a.ShopIds.ToList() }).ToList(),
                    Lookups = store.Lookups.Where(l => l.CompanyId == s.CompanyId).OrderBy(l => l.Kind).ThenBy(l => l.Name)
                        .Select(l => new LookupDto { Id = l.Id, Kind = l.Kind, Name = l.Name }).ToList(),
                    PostalAccounts = store.PostalAccounts.Where(p => p.CompanyId == s.CompanyId)
                        .Select(p => new PostalAccountDto { Id = p.Id, Name = p.Name }).ToList(),
                };
        });
        return api;
    }
}
