// Stand-in of the program's server: print links. api/print/link builds the document's page from the store and
// answers a link to it on this server; the page is plain HTML that the browser prints.
using System.Net;
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class PrintPages
{
    /// <summary>
    /// Each kind the program prints ("statement", "invoice", "voucher", ...) builds its page's body from the store,
    /// or answers null when there is no such document. Called under the store's lock. Areas add their kinds in their
    /// Map method.
    /// </summary>
    public static readonly Dictionary<string, Func<Store, Session, Guid, string?, string?>> Kinds = new();

    public static RouteGroupBuilder MapPrint(this RouteGroupBuilder api)
    {
        api.MapPost("print/link", (PrintLinkRequest req, Session s, Store store, HttpContext ctx) =>
        {
            if (!Kinds.TryGetValue(req.Kind, out var build)) return Err.Bad("unknown_kind", "لا يمكن طباعة هذا النوع من المستندات.");
            string? body;
            lock (store.Sync) body = build(store, s, req.Id, req.Query);
            if (body == null) return Err.NotFound("المستند المطلوب للطباعة غير موجود.");
            var token = Guid.NewGuid().ToString("N");
            lock (store.Sync) store.PrintedPages[token] = Page(body);
            return Results.Ok(new PrintLink { Url = $"{ctx.Request.Scheme}://{ctx.Request.Host}/print/{token}" });
        });
        return api;
    }

    /// <summary>The page a print link opens; needs no token, the link itself is the secret.</summary>
    public static void MapPrintPages(this WebApplication app) =>
        app.MapGet("print/{token}", (string token, Store store) =>
        {
            string? html;
            lock (store.Sync) html = store.PrintedPages.GetValueOrDefault(token);
            return html == null ? Err.NotFound() : Results.Content(html, "text/html; charset=utf-8");
        });

    private static string Page(string body) =>
        "<!doctype html><html lang=\"ar\" dir=\"rtl\"><head><meta charset=\"utf-8\"><title>طباعة</title>" +
        "<style>body{font-family:sans-serif;margin:24px}table{border-collapse:collapse;width:100%}" +
        "td,th{border:1px solid #ccc;padding:4px 8px;text-align:right}</style></head>" +
        "<body onload=\"window.print()\">" + body + "</body></html>";

    /// <summary>A status in the program's words (its StatusBadge).</summary>
    public static string StatusWord(string status) => status switch
    {
        "Approved" => "معتمد", "Pending" => "بانتظار الاعتماد", "Rejected" => "مرفوض", "Cancelled" => "ملغى", _ => status,
    };

    /// <summary>HTML-encodes a value for a page.</summary>
    public static string H(object? value) => WebUtility.HtmlEncode(value?.ToString() ?? "");

    /// <summary>A table with a header row and one row a record, each cell encoded.</summary>
    public static string Table(IEnumerable<string> head, IEnumerable<IEnumerable<object?>> rows) =>
        "<table><tr>" + string.Concat(head.Select(h => "<th>" + H(h) + "</th>")) + "</tr>" +
        string.Concat(rows.Select(r => "<tr>" + string.Concat(r.Select(c => "<td>" + H(c) + "</td>")) + "</tr>")) + "</table>";
}

public partial class Store
{
    /// <summary>Printed pages by their link's token.</summary>
    public Dictionary<string, string> PrintedPages { get; } = new();
}
