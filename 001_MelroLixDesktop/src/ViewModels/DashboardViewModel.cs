/*
 * Fetches one DashboardDto from "api/dashboard" when constructed and again on each reload. It
 * fills three observable collections from it (shop bars, overdue bucket rows and up to three
 * approvals), then raises a change for every property so each computed display string re-reads
 * Data. Those strings fall back to "—" or empty text while Data is null. Deciding an approval
 * posts the decision and then reloads the whole dashboard. PagerVm keeps page and total,
 * recomputes its derived paging values whenever either changes, and calls its reload callback when
 * the user moves to another page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using static MelroLix.Desktop.Services.Fmt;

namespace MelroLix.Desktop.ViewModels
{
    public record ShopBar(string Name, string Amount, double Ratio)
    {
        /// <summary>
        /// Scales a 0..1 ratio to 150 with a floor of 6, so even a tiny shop shows a visible bar: a
        /// ratio of 0.02 gives 3, which is raised to 6, and a ratio of 0.25 gives 37.5.
        /// </summary>
        public double BarWidth => Math.Max(6, Ratio * 150);
    }

    public record BucketRow(string Label, string Pct, string Hex)
    {
        public IBrush Color => Brush.Parse(Hex);
    }

    public partial class DashboardViewModel : ViewModelBase
    {
        private readonly ShellViewModel shell;

        public ObservableCollection<ShopBar> Shops { get; } = new();
        public ObservableCollection<BucketRow> Buckets { get; } = new();
        public ObservableCollection<ApprovalRow> Approvals { get; } = new();

        [ObservableProperty] private DashboardDto? data;
        [ObservableProperty] private string period = "month";

        public DashboardViewModel(ShellViewModel shell)
        {
            this.shell = shell;
            // The load is started without being awaited, so bindings show placeholders until Data
            // arrives.
            LoadAsync();
        }

        /// <summary>
        /// Before noon local time the morning greeting is used, otherwise the evening one; only the
        /// first space-separated word of the full name is shown.
        /// </summary>
        public string Greeting => (DateTime.Now.Hour < 12 ? "صباح الخير، " : "مساء الخير، ")
            + shell.User.FullName.Split(' ')[0];

        public string Subtitle => LongToday() + " · " + shell.User.CompanyName;

        /// <summary>مصفوفة المخطط: اسم الشهر والمستحق والمحصل.</summary>
        public IReadOnlyList<(string Month, decimal Due, decimal Collected)>? Trend =>
            Data?.CollectionTrend.Select(t =>
                (MonthName(int.Parse(t.Month.Substring(5))), t.Due, t.Collected)).ToList();

        /// <summary>
        /// Both Slices and Buckets index into this array by bucket position, so the chart and its
        /// legend get matching colours; i % 5 makes a sixth bucket reuse the first colour.
        /// </summary>
        private static readonly string[] BucketColors = { "#E3B341", "#D9822B", "#CF3A2C", "#7C3AED", "#687387" };

        public IReadOnlyList<(decimal Value, string Hex)>? Slices =>
            Data?.OverdueBuckets.Select((b, i) => (b.Amount, BucketColors[i % 5])).ToList();

        public string Sales => Data != null ? Millions(Data.SalesTotal) : "—";
        public string SalesNote => Data != null
            ? $"{Change(Data.SalesChangePct)} عن الشهر الماضي · {Data.InvoiceCount} فاتورة" : "";
        public string Rate => Data != null ? Data.CollectionRate.ToString("0.0", CultureInfo.InvariantCulture) : "—";
        public double RateValue => (double)(Data?.CollectionRate ?? 0);
        public string RateNote => Data != null
            ? $"{Short(Data.CollectionCollected)} من {Short(Data.CollectionDue)} DA" : "";
        public string Overdue => Data != null ? Millions(Data.Overdue) : "—";
        /// <summary>
        /// True only when data has loaded and AwaitingPost is positive.
        /// </summary>
        public bool HasAwaiting => Data is { AwaitingPost: > 0 };

        public string AwaitingNote => Data != null
            ? "بانتظار نتيجة البريد: " + Millions(Data.AwaitingPost)
              + " مليون DA · " + Count(Data.AwaitingPostCustomers)
              + " عميل، ليسوا متأخرين"
            : "";
        public string OverdueNote => Data != null
            ? $"{Count(Data.OverdueCustomers)} عميل · {Data.OverdueOver90Customers} تجاوزوا 90 يوماً" : "";
        public string NewCustomers => Data?.NewCustomers.ToString() ?? "—";
        public string NewCustomersNote => Data != null
            ? $"{Change(Data.NewCustomersChangePct)} · أغلبهم من {Data.TopEmployer ?? "—"}" : "";
        public string MonthTitle => Data != null ? MonthLabel(Data.Month) : "";
        public string PendingCount => (Data?.PendingApprovals ?? 0).ToString();

        public DeductionBatchDto? Rec => Data?.LatestReconciliation;
        public bool HasRec => Rec != null;
        public string RecTitle => Rec != null
            ? $"مطابقة {MonthLabel(Rec.Month)} · {Rec.PostalAccountName}" : "";
        /// <summary>
        /// Excess lines count as matched; a LineCount of 0 yields 0 instead of dividing by zero.
        /// For example, Matched 80, Excess 5 and LineCount 100 give 85.0, shown as "85.0%".
        /// </summary>
        public double RecMatchedPct => Rec is { LineCount: not 0 }
            ? 100.0 * (Rec.Matched + Rec.Excess) / Rec.LineCount : 0;
        public string RecMatchedText => RecMatchedPct.ToString("0.0", CultureInfo.InvariantCulture) + "%";

        [RelayCommand]
        private Task LoadAsync() => RunAsync(async () =>
        {
            Data = await shell.Api.GetAsync<DashboardDto>("api/dashboard");

            Shops.Clear();
            // The maximum is taken over all shops, even though only the first six are shown. An
            // empty list uses 1, and Math.Max(1, max) keeps the divisor at least 1. For example, a
            // max of 400000 and a shop with 100000 gives a ratio of 0.25.
            var max = Data.ShopSales.Count == 0 ? 1 : Data.ShopSales.Max(s => s.Amount);
            foreach (var s in Data.ShopSales.Take(6))
                Shops.Add(new ShopBar(s.ShopName, Short(s.Amount), (double)(s.Amount / Math.Max(1, max))));

            Buckets.Clear();
            for (var i = 0; i < Data.OverdueBuckets.Count; i++)
                Buckets.Add(new BucketRow(Data.OverdueBuckets[i].Label,
                    Data.OverdueBuckets[i].Pct.ToString("0", CultureInfo.InvariantCulture) + "%",
                    BucketColors[i % 5]));

            Approvals.Clear();
            // Approvals are fetched only if the user holds either approval permission; otherwise
            // the list stays empty.
            if (shell.Api.Can("orders.approve") || shell.Api.Can("requests.approve"))
                foreach (var p in (await shell.Api.GetAsync<List<ApprovalItem>>("api/approvals")).Take(3))
                    Approvals.Add(new ApprovalRow(p, this));

            // An empty name notifies every property, so the many computed strings that depend on
            // Data refresh. The Data setter on its own announces only Data.
            OnPropertyChanged(string.Empty);
        });

        /// <summary>
        /// The route takes the item kind and id, for example ".../{Kind}/{Id}/approve". The request
        /// body is a default DecisionRequest, and the full reload afterwards refreshes counts as
        /// well as the list.
        /// </summary>
        public async Task DecideAsync(ApprovalRow row, bool approve) => await RunAsync(async () =>
        {
            await shell.Api.PostAsync<object>(
                $"api/approvals/{row.Item.Kind}/{row.Item.Id}/{(approve ? "approve" : "reject")}",
                new DecisionRequest());
            await LoadAsync();
        });

        [RelayCommand]
        private void OpenRec() => shell.Navigate("rec");
    }

    /// <summary>شريط التقليب: «← السابق … التالي →» مع انتقال إلى الرقم.</summary>
    public partial class PagerVm : ObservableObject
    {
        private readonly Action reload;

        [ObservableProperty]
        private int page = 1;

        [ObservableProperty]
        private int total;

        [ObservableProperty]
        private string pageText = "1";

        public PagerVm(int pageSize, Action reload)
        {
            PageSize = pageSize;
            this.reload = reload;
        }

        public int PageSize { get; }
        /// <summary>
        /// Ceiling division with a minimum of 1: Total 45 and PageSize 20 give 64/20 = 3; Total 0
        /// gives 19/20 = 0, which is raised to 1.
        /// </summary>
        public int Pages => Math.Max(1, (Total + PageSize - 1) / PageSize);
        public bool CanPrev => Page > 1;
        public bool CanNext => Page < Pages;
        public bool IsVisible => Pages > 1;
        public string PagesText => "من " + Count(Pages);

        /// <summary>
        /// For page 3, size 20 and total 45, this reads "41–45 من 45"; the upper end is capped at
        /// Total.
        /// </summary>
        public string RangeText => Total == 0
            ? ""
            : Count((Page - 1) * PageSize + 1) + "–" + Count(Math.Min(Page * PageSize, Total))
              + " من " + Count(Total);

        /// <summary>
        /// Zero-based offset of the first row of the current page.
        /// </summary>
        public int Skip => (Page - 1) * PageSize;

        /// <summary>
        /// The generated setters announce only Page or Total, so each derived property is announced
        /// here by name.
        /// </summary>
        private void Notify()
        {
            foreach (var n in new[] { nameof(Pages), nameof(CanPrev), nameof(CanNext),
                nameof(IsVisible), nameof(PagesText), nameof(RangeText) })
                OnPropertyChanged(n);
        }

        /// <summary>
        /// Page is kept at 1 or more but is not capped to Pages. Set does not call reload.
        /// </summary>
        public void Set(int page, int total)
        {
            Total = total;
            Page = Math.Max(1, page);
        }

        public void Reset()
        {
            Page = 1;
            // Set explicitly because when Page is already 1 the generated setter skips the change,
            // and stale typed text would otherwise remain.
            PageText = "1";
        }

        partial void OnPageChanged(int value)
        {
            PageText = value.ToString(CultureInfo.InvariantCulture);
            Notify();
        }

        partial void OnTotalChanged(int value)
        {
            Notify();
        }

        /// <summary>
        /// At the first or last page the command does nothing and does not reload.
        /// </summary>
        [RelayCommand] private void Prev() { if (CanPrev) { Page--; reload(); } }
        [RelayCommand] private void Next() { if (CanNext) { Page++; reload(); } }
        [RelayCommand]
        private void Go()
        {
            // Text that does not parse is replaced with the current page number, and no reload
            // happens.
            if (!int.TryParse(PageText?.Trim(), out var p))
            {
                PageText = Page.ToString(CultureInfo.InvariantCulture);
                return;
            }
            // Clamped into 1..Pages: typing 99 with 3 pages goes to 3, and typing 0 goes to 1.
            p = Math.Max(1, Math.Min(p, Pages));
            // Choosing the current page only normalises the text (for example " 2" becomes "2")
            // and skips the reload.
            if (p == Page) { PageText = p.ToString(CultureInfo.InvariantCulture); return; }
            Page = p;
            reload();
        }
    }
}
