// Stand-in of the program's server: deductions by month. The month strip and a month's figures, lines, action lists and
// report (.xlsx) are computed from the store's batches; post files (.txt) and bank/postal statements (CSV or .xlsx)
// become batches; lines are linked or confirmed by hand; a month in review is approved.
// A post file is text: a first line "ALGERIE POSTE|PRELEVEMENTS|yyyy-MM|<postal account name>", then one line an order
// "account|name|reference|amount|date|code" (code 00 collected, 01 rejected, any other an "other code"). Any other file
// answers not_post_file.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class DeductionEndpoints
{
    private const int ActionPageSize = 100;

    public static RouteGroupBuilder MapDeductions(this RouteGroupBuilder api)
    {
        var g = api.MapGroup("deductions");
        g.Need("deductions.manage");

        g.MapGet("months", (Session s, Store store) =>
        {
            lock (store.Sync)
                return store.DeductionBatches.Where(b => b.CompanyId == s.CompanyId).Select(b => b.Month).Distinct()
                    .OrderByDescending(m => m, StringComparer.Ordinal)
                    .Select(m => new DeductionMonthItem { Month = m, Label = Store.MonthLabel(m), Status = Status(store, s, m) }).ToList();
        });

        g.MapGet("month/{m}", (string m, Session s, Store store) =>
        {
            CheckMonth(m);
            lock (store.Sync) return MonthDto(store, s, m);
        });

        g.MapGet("month/{m}/lines", (string m, string? tab, string? q, int? page, int? pageSize, Session s, Store store) =>
        {
            CheckMonth(m);
            lock (store.Sync)
            {
                var rows = Lines(store, s, m).Where(x => tab switch
                {
                    "collected" => x.Line.Outcome == "collected",
                    "rejected" => x.Line.Outcome != "collected",
                    "review" => x.Line.MatchStatus != "Matched",
                    _ => true,
                });
                if (!string.IsNullOrWhiteSpace(q))
                {
                    var t = q.Trim();
                    rows = rows.Where(x => new[] { x.Line.Name, x.Line.AccountNumber, x.Line.Reference, store.Customer(x.Line.CustomerId ?? default)?.FullName }
                        .Any(v => v?.Contains(t, StringComparison.OrdinalIgnoreCase) == true));
                }
                var all = rows.ToList();
                var size = Math.Clamp(pageSize ?? 50, 1, 500);
                return new PagedResult<DeductionLineDto>
                {
                    Total = all.Count,
                    Items = all.Skip((Math.Max(page ?? 1, 1) - 1) * size).Take(size).Select(x => LineDto(store, x.Batch, x.Line)).ToList(),
                };
            }
        });

        g.MapGet("month/{m}/actions/{key}", (string m, string key, int? page, Session s, Store store) =>
        {
            CheckMonth(m);
            lock (store.Sync)
            {
                var items = ActionItems(store, s, m, key);
                return new PagedResult<DeductionActionItem>
                {
                    Total = items.Count,
                    Items = items.Skip((Math.Max(page ?? 1, 1) - 1) * ActionPageSize).Take(ActionPageSize).ToList(),
                };
            }
        });

        g.MapPost("month/{m}/approve", (string m, Session s, Store store) =>
        {
            CheckMonth(m);
            lock (store.Sync)
            {
                if (Status(store, s, m) != "Review") return Err.Of(409, "not_in_review", "لا يُعتمد إلا شهر قيد المراجعة.");
                var from = store.Payments.Count;
                foreach (var b in Batches(store, s, m))
                {
                    b.Status = "Approved";
                    foreach (var l in b.Lines) store.ApplyLine(l, s.CompanyId, s.User.FullName);
                }
                // What the month collected is written in the journal.
                foreach (var p in store.Payments.Skip(from).ToList()) store.PostDeduction(p, s.User.FullName);
                return Results.Ok(MonthDto(store, s, m));
            }
        });

        g.MapGet("month/{m}/report", (string m, Session s, Store store) =>
        {
            CheckMonth(m);
            byte[] bytes;
            lock (store.Sync)
            {
                if (Status(store, s, m) == "Empty") return Err.NotFound("لا ملف اقتطاع لهذا الشهر.");
                bytes = Report(store, s, m);
            }
            return Results.File(bytes, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", $"deductions-{m}.xlsx");
        });

        g.MapPost("{batchId:guid}/lines/{lineId:guid}/match", (Guid batchId, Guid lineId, MatchLineRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var (b, l) = FindLine(store, s, batchId, lineId);
                var c = store.Customer(req.CustomerAccountId);
                if (c == null || c.CompanyId != s.CompanyId) return Err.NotFound("العميل غير موجود.");
                Invoice? inv = null;
                if (req.InvoiceId is { } iid)
                {
                    inv = store.Invoice(iid);
                    if (inv == null || inv.CustomerId != c.Id) return Err.Bad("bad_invoice", "الفاتورة لا تخص هذا العميل.");
                }
                store.LinkLine(l, c, inv, true);
                if (b.Status == "Approved") store.ApplyLine(l, s.CompanyId, s.User.FullName);
                return Results.Ok(LineDto(store, b, l));
            }
        });

        g.MapPost("{batchId:guid}/lines/{lineId:guid}/confirm", (Guid batchId, Guid lineId, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var (b, l) = FindLine(store, s, batchId, lineId);
                if (l.MatchStatus != "Suggested" || store.Customer(l.CustomerId ?? default) is not { } c)
                    return Err.Of(409, "no_suggestion", "لا اقتراح لتأكيده في هذا السطر.");
                store.LinkLine(l, c, null, true);
                if (b.Status == "Approved") store.ApplyLine(l, s.CompanyId, s.User.FullName);
                return Results.Ok(LineDto(store, b, l));
            }
        });

        g.MapPost("import-post", async (HttpContext ctx, Session s, Store store) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            if (form.Files.Count == 0) return Err.Bad("no_file", "لم يُرسل أي ملف.");
            var result = new List<DeductionBatchDto>();
            foreach (var file in form.Files)
            {
                var text = await ReadText(file);
                var lines = text.Split('\n').Select(x => x.TrimEnd('\r')).Where(x => x.Trim().Length > 0).ToList();
                var head = lines.FirstOrDefault()?.Split('|') ?? Array.Empty<string>();
                if (head.Length < 3 || head[0].Trim() != "ALGERIE POSTE" || !Regex.IsMatch(head[2].Trim(), @"^\d{4}-\d{2}$"))
                    return Err.Bad("not_post_file", file.FileName + " ليس ملف اقتطاع بريدي: استورده ككشف بنكي أو بريدي.");
                var rows = lines.Skip(1).Select(x => x.Split('|')).Where(c => c.Length >= 4).Select(c =>
                    ((string?)c[0].Trim(), (string?)c[1].Trim(), (string?)c[2].Trim(), ParseAmount(c[3]) ?? 0m, c.Length > 5 ? c[5].Trim() : "00")).ToList();
                lock (store.Sync)
                {
                    var account = store.PostalAccounts.FirstOrDefault(p => p.CompanyId == s.CompanyId && head.Length > 3 && p.Name == head[3].Trim())
                        ?? store.PostalAccounts.First(p => p.CompanyId == s.CompanyId);
                    var batch = store.AddDeductionBatch(s.CompanyId, account.Id, head[2].Trim(), file.FileName, s.User.FullName, rows);
                    foreach (var (l, c) in batch.Lines.Zip(lines.Skip(1).Select(x => x.Split('|')).Where(c => c.Length >= 5)))
                        l.DeductedOn = c[4].Trim();
                    result.Add(BatchDto(store, batch));
                }
            }
            return Results.Ok(result);
        });

        g.MapPost("columns", async (HttpContext ctx) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            if (form.Files.GetFile("file") is not { } file) return Err.Bad("no_file", "لم يُرسل أي ملف.");
            var table = await ReadTable(file, 1);
            return table.Count == 0 ? Err.Bad("empty_file", "الملف فارغ.") : Results.Ok(new { headers = table[0] });
        });

        g.MapPost("import", async (HttpContext ctx, Session s, Store store) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            if (form.Files.GetFile("file") is not { } file) return Err.Bad("no_file", "لم يُرسل أي ملف.");
            var month = form["month"].ToString();
            CheckMonth(month);
            ImportMapping? map;
            try { map = JsonSerializer.Deserialize<ImportMapping>(form["mapping"].ToString(), JsonSerializerOptions.Web); }
            catch (JsonException) { map = null; }
            if (map == null) return Err.Bad("bad_mapping", "تحديد الأعمدة غير صالح.");
            var table = await ReadTable(file, null);
            var headerAt = Math.Max(map.HeaderRow, 1) - 1;
            if (table.Count <= headerAt) return Err.Bad("empty_file", "الملف فارغ.");
            var headers = table[headerAt];
            int Col(string? name) => string.IsNullOrEmpty(name) ? -1 : headers.IndexOf(name);
            int acc = Col(map.AccountColumn), amt = Col(map.AmountColumn), nam = Col(map.NameColumn), rf = Col(map.ReferenceColumn),
                dt = Col(map.DateColumn), st = Col(map.StatusColumn);
            if (acc < 0 || amt < 0) return Err.Bad("bad_mapping", "عمود الحساب وعمود المبلغ غير موجودين في الملف.");
            string? Cell(List<string> r, int i) => i >= 0 && i < r.Count && r[i].Trim().Length > 0 ? r[i].Trim() : null;
            var rows = table.Skip(headerAt + 1).Where(r => Cell(r, acc) != null || Cell(r, amt) != null)
                .Select(r => (Cell(r, acc), Cell(r, nam), Cell(r, rf), ParseAmount(Cell(r, amt)) ?? 0m, StatusCode(Cell(r, st)))).ToList();
            lock (store.Sync)
            {
                var account = store.PostalAccounts.FirstOrDefault(p => p.CompanyId == s.CompanyId && p.Id.ToString() == form["postalAccountId"].ToString());
                if (account == null) return Err.Bad("bad_account", "اختر الحساب البريدي.");
                var batch = store.AddDeductionBatch(s.CompanyId, account.Id, month, file.FileName, s.User.FullName, rows);
                if (dt >= 0)
                    foreach (var (l, r) in batch.Lines.Zip(table.Skip(headerAt + 1).Where(r => Cell(r, acc) != null || Cell(r, amt) != null)))
                        l.DeductedOn = Cell(r, dt) ?? l.DeductedOn;
                return Results.Ok(BatchDto(store, batch));
            }
        });

        return api;
    }

    /// <summary>The postal accounts the import panel picks from (the setup bundle's other lists are the customers
    /// area's).</summary>
    // ------------------------------------------------------------------ month

    private static void CheckMonth(string m)
    {
        if (!Regex.IsMatch(m, @"^\d{4}-(0[1-9]|1[0-2])$")) throw new ApiProblem(400, "bad_month", "الشهر غير صالح.");
    }

    private static IEnumerable<DeductionBatch> Batches(Store store, Session s, string m) =>
        store.DeductionBatches.Where(b => b.CompanyId == s.CompanyId && b.Month == m).OrderBy(b => b.CreatedAt);

    private static IEnumerable<(DeductionBatch Batch, DeductionLine Line)> Lines(Store store, Session s, string m) =>
        Batches(store, s, m).SelectMany(b => b.Lines.Select(l => (b, l)));

    private static string Status(Store store, Session s, string m)
    {
        var batches = Batches(store, s, m).ToList();
        return batches.Count == 0 ? "Empty" : batches.Any(b => b.Status == "Review") ? "Review" : "Approved";
    }

    private static DeductionFigure Figure(IEnumerable<decimal> amounts)
    {
        var list = amounts.ToList();
        return new DeductionFigure { Amount = list.Sum(), Count = list.Count };
    }

    /// <summary>Instalments due in the month on the company's CCP invoices.</summary>
    private static List<(Customer Customer, Invoice Invoice, Installment Installment)> Due(Store store, Session s, string m) =>
        store.Customers.Where(c => c.CompanyId == s.CompanyId)
            .SelectMany(c => store.DueIn(c.Id, m).Select(d => (c, d.Invoice, d.Installment))).ToList();

    private static DeductionMonthDto MonthDto(Store store, Session s, string m)
    {
        var lines = Lines(store, s, m).Select(x => x.Line).ToList();
        var noOrder = ActionItems(store, s, m, "noorder");
        return new DeductionMonthDto
        {
            Month = m,
            Label = Store.MonthLabel(m),
            Status = Status(store, s, m),
            TotalLines = lines.Count,
            CollectedLines = lines.Count(l => l.Outcome == "collected"),
            RejectedLines = lines.Count(l => l.Outcome != "collected"),
            ReviewLines = lines.Count(l => l.MatchStatus != "Matched"),
            Expected = Figure(Due(store, s, m).Select(d => d.Installment.Amount)),
            Collected = Figure(lines.Where(l => l.Outcome == "collected").Select(l => l.Amount)),
            Rejected = Figure(lines.Where(l => l.Outcome == "rejected").Select(l => l.Amount)),
            OtherCode = Figure(lines.Where(l => l.Outcome == "other").Select(l => l.Amount)),
            NoOrder = Figure(noOrder.Select(i => i.Amount)),
            AutoMatched = lines.Count(l => l.MatchStatus == "Matched" && !l.Manual),
            Files = Batches(store, s, m).Select(b => new DeductionFileDto
            {
                FileName = b.FileName, LineCount = b.Lines.Count, Total = b.Lines.Sum(l => l.Amount),
                Deducted = b.Lines.Where(l => l.Outcome == "collected").Sum(l => l.Amount), Status = b.Status,
                UploadedAt = b.CreatedAt, UploadedBy = b.CreatedBy,
            }).ToList(),
            Actions = Cards.Select(c => new DeductionActionDto
            {
                Key = c.Key, Tone = c.Tone, Title = c.Title, Subtitle = c.Subtitle, Detail = c.Detail, ActionLabel = c.ActionLabel,
                Count = c.Key == "noorder" ? noOrder.Count : ActionItems(store, s, m, c.Key).Count,
            }).ToList(),
        };
    }

    private static readonly (string Key, string Tone, string Title, string Subtitle, string Detail, string ActionLabel)[] Cards =
    {
        ("finished", "late", "اقتطاع بعد انتهاء الدين", "عملاء لا دين عليهم وما زال البريد يقتطع منهم",
            "يُردّ المبلغ المقتطع ويُطلب من البريد إيقاف أمر الاقتطاع.", "قائمة الإيقاف"),
        ("noorder", "gold", "أقساط بلا أمر اقتطاع", "قسط مستحق هذا الشهر ولا سطر له في ملف البريد",
            "يُرسل أمر اقتطاع جديد أو يُتابَع العميل للدفع نقداً.", "إرسال الأوامر"),
        ("rejected", "part", "اقتطاعات مرفوضة", "رفض البريد الاقتطاع من حساب العميل",
            "يُتصل بالعميل لتسوية القسط قبل الشهر القادم.", "قائمة الاتصال"),
    };

    /// <summary>The customers behind an action card, derived from the month's lines.</summary>
    private static List<DeductionActionItem> ActionItems(Store store, Session s, string m, string key)
    {
        DeductionActionItem Item(Customer c, string reference, decimal amount, string note) => new()
        {
            CustomerAccountId = c.Id, FullName = c.FullName, AccountNo = c.AccountNo, DeductionAccountNumber = c.DeductionAccountNumber ?? "",
            Reference = reference, Amount = amount, Note = note,
        };
        var lines = Lines(store, s, m).Select(x => x.Line).ToList();
        IEnumerable<DeductionActionItem> items = key switch
        {
            "finished" => lines.Where(l => l.MatchStatus == "Matched" && l.ExcessAmount > 0 && store.Customer(l.CustomerId ?? default) != null)
                .Select(l => Item(store.Customer(l.CustomerId!.Value)!, l.Reference ?? "", l.ExcessAmount, "يُردّ المبلغ ويُوقف الأمر")),
            "rejected" => lines.Where(l => l.Outcome == "rejected" && store.Customer(l.CustomerId ?? default) != null)
                .Select(l => Item(store.Customer(l.CustomerId!.Value)!, l.Reference ?? "", l.Amount, l.OutcomeLabel)),
            // Only a month whose file came can say which instalments it has no order for.
            "noorder" => Due(store, s, m).Where(_ => lines.Count > 0)
                .Where(d => !lines.Any(l => l.MatchStatus == "Matched" && l.CustomerId == d.Customer.Id))
                .Select(d => Item(d.Customer, d.Invoice.No, d.Installment.Amount, "القسط " + d.Installment.Seq)),
            _ => Enumerable.Empty<DeductionActionItem>(),
        };
        return items.OrderBy(i => i.FullName, StringComparer.Ordinal).ToList();
    }

    // ------------------------------------------------------------------ lines

    private static (DeductionBatch, DeductionLine) FindLine(Store store, Session s, Guid batchId, Guid lineId)
    {
        var b = store.DeductionBatches.FirstOrDefault(x => x.Id == batchId && x.CompanyId == s.CompanyId);
        var l = b?.Lines.FirstOrDefault(x => x.Id == lineId);
        return l == null ? throw new ApiProblem(404, "not_found", "السطر غير موجود.") : (b!, l);
    }

    private static DeductionLineDto LineDto(Store store, DeductionBatch b, DeductionLine l)
    {
        var c = store.Customer(l.CustomerId ?? default);
        var (issue, action) = l.MatchStatus switch
        {
            "Unknown" => ("لا عميل بهذا الحساب", "find"),
            "Suggested" => ("الحساب غير مطابق، والاسم يطابق عميلاً", "link"),
            "Ambiguous" => ("للعميل أكثر من فاتورة مفتوحة", "pick"),
            _ when l.ExcessAmount > 0 => ("لا دين على العميل: يُردّ المبلغ", "refund"),
            _ => ((string?)null, (string?)null),
        };
        return new DeductionLineDto
        {
            Id = l.Id, RowNo = l.RowNo, AccountNumber = l.AccountNumber, Name = l.Name, Reference = l.Reference, Amount = l.Amount,
            DeductedOn = l.DeductedOn, MatchStatus = l.MatchStatus, Confidence = l.Confidence, CustomerAccountId = l.CustomerId,
            CustomerName = c?.FullName, CustomerAccountNo = c?.AccountNo, InvoiceId = l.InvoiceId,
            InvoiceNo = store.Invoice(l.InvoiceId ?? default)?.No, InstallmentSeq = l.InstallmentSeq, ExcessAmount = l.ExcessAmount,
            Outcome = l.Outcome, OutcomeLabel = l.OutcomeLabel, Issue = issue, Action = action, BatchFile = b.FileName, BatchId = b.Id,
        };
    }

    internal static DeductionBatchDto BatchDto(Store store, DeductionBatch b) => new()
    {
        Id = b.Id, Month = b.Month, PostalAccountId = b.PostalAccountId,
        PostalAccountName = store.PostalAccounts.FirstOrDefault(p => p.Id == b.PostalAccountId)?.Name ?? "",
        FileName = b.FileName, CreatedAt = b.CreatedAt, Status = b.Status, LineCount = b.Lines.Count,
        Matched = b.Lines.Count(l => l.MatchStatus == "Matched" && l.ExcessAmount == 0),
        Suggested = b.Lines.Count(l => l.MatchStatus == "Suggested"),
        Ambiguous = b.Lines.Count(l => l.MatchStatus == "Ambiguous"),
        Unknown = b.Lines.Count(l => l.MatchStatus == "Unknown"),
        Rejected = b.Lines.Count(l => l.Outcome == "rejected"),
        TotalAmount = b.Lines.Sum(l => l.Amount),
        Excess = b.Lines.Count(l => l.ExcessAmount > 0),
        ExcessAmount = b.Lines.Sum(l => l.ExcessAmount),
    };

    // ------------------------------------------------------------------ files

    private static decimal? ParseAmount(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        var t = new string(s.Where(ch => char.IsDigit(ch) || ch is '.' or ',' or '-').ToArray());
        // "12 500,50" and "12,500.50": the last separator is the decimal one.
        var dec = Math.Max(t.LastIndexOf('.'), t.LastIndexOf(','));
        if (dec >= 0 && t.Length - dec - 1 is 1 or 2) t = t[..dec].Replace(".", "").Replace(",", "") + "." + t[(dec + 1)..];
        else t = t.Replace(".", "").Replace(",", "");
        return decimal.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out var v) ? v : null;
    }

    /// <summary>A statement's status cell as a post code: 00 collected, 01 rejected, the cell itself otherwise.</summary>
    private static string StatusCode(string? cell)
    {
        var t = cell?.Trim().ToLowerInvariant() ?? "";
        if (t is "01" or "rejeté" or "rejete" or "rejected" || t.Contains("rej") || t.Contains("رفض") || t.Contains("لم ")) return "01";
        if (t is "" or "00" or "ok" or "payé" or "paye" or "prélevé" or "preleve" or "collected" || t.Contains("اقت") || t.Contains("تم")) return "00";
        return cell!.Trim();
    }

    private static async Task<string> ReadText(IFormFile file)
    {
        using var r = new StreamReader(file.OpenReadStream(), Encoding.UTF8, true);
        return await r.ReadToEndAsync();
    }

    /// <summary>The rows of a CSV/text statement (separator ; , or tab, whichever the first line holds most of) or of
    /// an .xlsx's first sheet, as text cells; at most `take` rows.</summary>
    private static async Task<List<List<string>>> ReadTable(IFormFile file, int? take)
    {
        using var ms = new MemoryStream();
        await file.CopyToAsync(ms);
        var bytes = ms.ToArray();
        var rows = new List<List<string>>();
        // An .xlsx is a zip: it starts with "PK".
        if (bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K')
        {
            try
            {
                using var wb = new XLWorkbook(new MemoryStream(bytes));
                var ws = wb.Worksheets.First();
                var last = ws.LastColumnUsed()?.ColumnNumber() ?? 0;
                foreach (var row in ws.RowsUsed())
                {
                    rows.Add(Enumerable.Range(1, last).Select(i => row.Cell(i).GetFormattedString().Trim()).ToList());
                    if (rows.Count == take) break;
                }
                return rows;
            }
            catch (Exception e) when (e is not ApiProblem)
            {
                throw new ApiProblem(400, "bad_file", "تعذّرت قراءة ملف Excel.");
            }
        }
        var text = Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        var lines = text.Split('\n').Select(x => x.TrimEnd('\r')).Where(x => x.Trim().Length > 0).ToList();
        if (lines.Count == 0) return rows;
        var sep = new[] { ';', ',', '\t' }.OrderByDescending(c => lines[0].Count(ch => ch == c)).First();
        foreach (var line in lines.Take(take ?? int.MaxValue)) rows.Add(SplitCsv(line, sep));
        return rows;
    }

    private static List<string> SplitCsv(string line, char sep)
    {
        var cells = new List<string>();
        var sb = new StringBuilder();
        var quoted = false;
        for (var i = 0; i < line.Length; i++)
        {
            var ch = line[i];
            if (ch == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
            else if (ch == '"') quoted = !quoted;
            else if (ch == sep && !quoted) { cells.Add(sb.ToString().Trim()); sb.Clear(); }
            else sb.Append(ch);
        }
        cells.Add(sb.ToString().Trim());
        return cells;
    }

    /// <summary>The month's report: its figures, then every line with its match.</summary>
    private static byte[] Report(Store store, Session s, string m)
    {
        var dto = MonthDto(store, s, m);
        using var wb = new XLWorkbook();
        var sum = wb.AddWorksheet("الملخص");
        sum.RightToLeft = true;
        sum.Cell(1, 1).Value = "تقرير الاقتطاع " + dto.Label + " " + m[..4];
        sum.Cell(2, 1).Value = "الحالة"; sum.Cell(2, 2).Value = dto.Status;
        var figures = new[] { ("المتوقع", dto.Expected), ("المحصّل", dto.Collected), ("المرفوض", dto.Rejected), ("رمز آخر", dto.OtherCode), ("بلا أمر", dto.NoOrder) };
        sum.Cell(3, 1).Value = "البند"; sum.Cell(3, 2).Value = "المبلغ"; sum.Cell(3, 3).Value = "العدد";
        for (var i = 0; i < figures.Length; i++)
        {
            sum.Cell(4 + i, 1).Value = figures[i].Item1;
            sum.Cell(4 + i, 2).Value = figures[i].Item2.Amount;
            sum.Cell(4 + i, 3).Value = figures[i].Item2.Count;
        }
        var ws = wb.AddWorksheet("الأسطر");
        ws.RightToLeft = true;
        var head = new[] { "#", "الحساب", "الاسم", "المرجع", "المبلغ", "التاريخ", "النتيجة", "المطابقة", "العميل", "الفاتورة", "الملف" };
        for (var i = 0; i < head.Length; i++) ws.Cell(1, i + 1).Value = head[i];
        var r = 2;
        foreach (var (b, l) in Lines(store, s, m))
        {
            var d = LineDto(store, b, l);
            var cells = new XLCellValue[] { d.RowNo, d.AccountNumber ?? "", d.Name ?? "", d.Reference ?? "", d.Amount, d.DeductedOn ?? "",
                d.OutcomeLabel, d.MatchStatus, d.CustomerName ?? "", d.InvoiceNo ?? "", d.BatchFile ?? "" };
            for (var i = 0; i < cells.Length; i++) ws.Cell(r, i + 1).Value = cells[i];
            r++;
        }
        ws.Columns().AdjustToContents();
        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        return ms.ToArray();
    }
}
