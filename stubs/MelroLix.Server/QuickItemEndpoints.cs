// Stand-in of the program's server: creating an item from the purchase invoice (the suggestions for its form, and
// the item itself).
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class QuickItemEndpoints
{
    public static RouteGroupBuilder MapQuickItem(this RouteGroupBuilder api)
    {
        api.MapGet("items/new-info", (Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var items = store.Items.Where(i => i.CompanyId == s.CompanyId).ToList();
                return new NewItemInfo
                {
                    SuggestedCode = SuggestedCode(items),
                    Brands = items.Select(i => i.Brand).OfType<string>().Where(b => b.Length > 0).Distinct().Order().ToList(),
                    Categories = items.Select(i => i.Category).Where(c => c.Length > 0).Distinct().Order().ToList(),
                };
            }
        }).Need("purchases.manage");

        api.MapPost("items", (CreateItemRequest req, Session s, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(req.Name)) return Err.Bad("name", "اكتب اسم الصنف.");
            lock (store.Sync)
            {
                var items = store.Items.Where(i => i.CompanyId == s.CompanyId).ToList();
                var code = req.Code.Trim().Length > 0 ? req.Code.Trim() : SuggestedCode(items);
                if (items.Any(i => string.Equals(i.Code, code, StringComparison.OrdinalIgnoreCase)))
                    return Err.Of(409, "code_taken", $"الرمز {code} مستعمل لصنف آخر.");
                var barcode = req.Barcode.Trim();
                if (barcode.Length > 0 && items.Any(i => i.Barcode == barcode))
                    return Err.Of(409, "barcode_taken", $"الباركود {barcode} مسجّل لصنف آخر.");
                var item = new Item
                {
                    Id = Guid.NewGuid(), CompanyId = s.CompanyId, Code = code, Name = req.Name.Trim(), Category = req.Category.Trim(),
                    Brand = req.Brand.Trim(), Barcode = barcode.Length > 0 ? barcode : null, TracksSerial = req.TracksSerial,
                };
                store.Items.Add(item);
                return Results.Ok(new ItemDto { Id = item.Id, Code = item.Code, Name = item.Name, Category = item.Category, TracksSerial = item.TracksSerial });
            }
        }).Need("purchases.manage");
        return api;
    }

    /// <summary>The first free code of the form IT-001.</summary>
    private static string SuggestedCode(List<Item> items)
    {
        var n = items.Count;
        string code;
        do code = $"IT-{++n:D3}"; while (items.Any(i => string.Equals(i.Code, code, StringComparison.OrdinalIgnoreCase)));
        return code;
    }
}
