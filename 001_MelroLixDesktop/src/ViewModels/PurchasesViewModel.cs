/*
 * Drives a purchases screen with four tabs: purchase invoices, drafts, purchase returns and
 * suppliers. Changing the tab, query, period, supplier or warehouse filter resets Page to 1 and
 * reloads from the server. Each row load carries a ticket from a Typing instance, and a response
 * whose ticket is no longer current is dropped. The suppliers tab fetches the whole matching list
 * and pages it locally through SupplierPager. Opening a supplier loads its file with server-paged
 * moves through MovesPager, guarded by fileSeq, and the pay dialog posts a payment voucher. The
 * constructor starts InitAsync, which fills the choices and then loads the summary and the current
 * tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels
{
    /// <summary>قائمة المشتريات (work-surface.jsx 1020) — فواتير / مسودات / مرتجعات / موردون بتبويبات، بحث وفترة ومورد ومخزن وترقيم 30/صفحة — جدول C.10.</summary>
    public partial class PurchasesViewModel : ViewModelBase
    {
        private readonly ShellViewModel shell;
        /// <summary>
        /// No page size is sent with the rows request, so this value is used only by RangeText and
        /// CanNext. It has to match how many rows the server returns per page.
        /// </summary>
        private const int PageSize = 30;
        /// <summary>التبويب الحالي. الحالة الأولى الفواتير.</summary>
        [ObservableProperty] private string tab;

        /// <summary>
        /// Raising a change with an empty name refreshes every bound property at once, including
        /// IsInvoices, IsDrafts and the other tab flags. The load is started without being awaited;
        /// ApiException is handled inside each loader.
        /// </summary>
        partial void OnTabChanged(string value) { Page = 1; OnPropertyChanged(string.Empty); LoadTabAsync(); }

        [ObservableProperty] private MelroLix.Contracts.PurchaseSummary summary = new PurchaseSummary();
        /// <summary>بنر أخضر أخير تحت المؤشرات (بعد الحفظ والتسديد) — work-surface 1022.</summary>
        [ObservableProperty] private string toast;
        /// <summary>تصفية الفواتير بمورد («كل الموردين» = Guid.Empty).</summary>
        [ObservableProperty] private SupplierDto supplierFilter;

        /// <summary>
        /// Takes a fresh ticket from the same Typing as the query, so the row loads share one
        /// sequence of tickets and only the current one applies its rows.
        /// </summary>
        partial void OnSupplierFilterChanged(SupplierDto value) { Page = 1; LoadRowsAsync(typing.Now()); }

        [ObservableProperty] private string query = "";

        /// <summary>
        /// Page is reset before the load is scheduled, so the delayed LoadRowsAsync asks for page 1
        /// of the new query.
        /// </summary>
        partial void OnQueryChanged(string value) { Page = 1; typing.Run(LoadRowsAsync); }

        [ObservableProperty] private FilterChoice period;

        partial void OnPeriodChanged(FilterChoice value) { Page = 1; LoadRowsAsync(typing.Now()); }

        [ObservableProperty] private WarehouseDto warehouseFilter;

        partial void OnWarehouseFilterChanged(WarehouseDto value) { Page = 1; LoadRowsAsync(typing.Now()); }

        /// <summary>
        /// Total is shared by the rows tabs and the returns tab (LoadReturnsAsync sets it too), so
        /// RangeText, CanPrev and CanNext work on both.
        /// </summary>
        [ObservableProperty] private int page = 1;
        [ObservableProperty] private int total;
        [ObservableProperty] private decimal sum;

        public ObservableCollection<PurchaseRowVm> Rows { get; } = new();
        public ObservableCollection<SupplierDto> SupplierChoices { get; } = new();
        public ObservableCollection<WarehouseDto> WarehouseChoices { get; } = new();
        /// <summary>
        /// Range() reads these keys. "all" falls through to no start date, so the request carries
        /// no from parameter.
        /// </summary>
        public List<FilterChoice> Periods { get; } = new()
        {
            new FilterChoice("30", "آخر 30 يوماً"), new FilterChoice("month", "هذا الشهر"),
            new FilterChoice("year", "هذه السنة"), new FilterChoice("all", "كل الفترات"),
        };

        public PurchasesViewModel(ShellViewModel shell, string tab = "invoices")
        {
            this.shell = shell;
            // Sets the backing field directly so OnTabChanged does not fire and no load starts
            // before InitAsync has filled the choices.
            this.tab = tab;
            // Default period is "all", also set on the field so OnPeriodChanged does not trigger
            // an early load.
            period = Periods[3];
            // The supplier pager's callback only re-slices the already loaded list and makes no
            // server call.
            SupplierPager = new PagerVm(20, FillSupplierPage);
            // Moving through move pages refetches the open supplier's file for the new page. It
            // does nothing when no file is open.
            MovesPager = new PagerVm(20, () => { if (File != null) LoadFileAsync(File.Supplier.Id); });
            InitAsync();
        }

        public bool IsInvoices => Tab == "invoices";
        public bool IsDrafts => Tab == "drafts";
        /// <summary>
        /// Invoices and drafts share the Rows table; LoadRowsAsync uses IsDrafts to pick the status
        /// filter.
        /// </summary>
        public bool IsRows => Tab is "invoices" or "drafts";
        public bool IsReturns => Tab == "returns";
        public bool IsSuppliers => Tab == "suppliers";
        /// <summary>
        /// Also decides in InitAsync whether cash boxes are loaded at all, so without this
        /// permission Boxes stays empty and PayBox is null.
        /// </summary>
        public bool CanPay => shell.Api.Can("vouchers.manage");

        // مرتجعات الشراء
        [ObservableProperty] private int returnsTotal;
        public ObservableCollection<ReturnRowVm> Returns { get; } = new();

        // قائمة الموردين (work-surface 1254، 1312): بحث بالاسم/الرمز/الهاتف/س.ت/ر.ج + تصفية
        [ObservableProperty] private string supplierQuery = "";

        /// <summary>
        /// The pager is reset first so the delayed search shows page 1 of the new results.
        /// </summary>
        partial void OnSupplierQueryChanged(string value)
        { SupplierPager.Reset(); supplierTyping.Run(SearchSuppliersAsync); }

        /// <summary>تصفية الموردين: all/owed/year — تُرسل إلى الخادم.</summary>
        [ObservableProperty] private string supplierFilterKey = "all";

        partial void OnSupplierFilterKeyChanged(string value)
        { SupplierPager.Reset(); SearchSuppliersAsync(supplierTyping.Now()); }

        public ObservableCollection<SupplierRowVm> SupplierRows { get; } = new();

        // ملف المورد
        [ObservableProperty] private SupplierFile file;
        [ObservableProperty] private string fileTab = "moves"; // moves | invoices | returns | payments

        /// <summary>
        /// The four flags are computed from FileTab, so each is raised by hand. When skipTabReload
        /// is set, the caller does its own load. Otherwise the tab's kind is refetched from the
        /// first move page.
        /// </summary>
        partial void OnFileTabChanged(string value)
        {
            OnPropertyChanged(nameof(FileMoves));
            OnPropertyChanged(nameof(FileInvoices));
            OnPropertyChanged(nameof(FileReturns));
            OnPropertyChanged(nameof(FilePayments));
            if (skipTabReload || File == null) return;
            MovesPager.Reset();
            Moves.Clear();
            LoadFileAsync(File.Supplier.Id);
        }

        public ObservableCollection<MoveRowVm> Moves { get; } = new();
        public string YearText => DateTime.Today.Year.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Joins the non-blank parts with three spaces. For example, code "S1", a blank phone and
        /// address "X" give "S1   X".
        /// </summary>
        public string FileContact => File == null ? "" : string.Join("   ", new[] { File.Supplier.Code, File.Supplier.Phone, File.Supplier.Address }.Where(s => !string.IsNullOrWhiteSpace(s)));
        /// <summary>
        /// Each id is prefixed with its label, and an id that is blank is left out entirely.
        /// </summary>
        public string FileIds => File == null ? "" : string.Join("   ", new[] { string.IsNullOrWhiteSpace(File.Supplier.Rc) ? null : "س.ت " + File.Supplier.Rc, string.IsNullOrWhiteSpace(File.Supplier.Nif) ? null : "ر.ج " + File.Supplier.Nif }.Where(s => s != null));
        public string PurchasesCountText => File == null ? "" : Fmt.Count(File.PurchasesCount);
        public string ReturnsCountText => File == null ? "" : Fmt.Count(File.ReturnsCount);
        /// <summary>
        /// Month name of today in the ar-DZ culture, independent of the machine's current culture.
        /// </summary>
        public string MonthName => DateTime.Today.ToString("MMMM", new CultureInfo("ar-DZ"));
        public bool HasFile => File != null;
        public bool FileMoves => FileTab == "moves";
        public bool FileInvoices => FileTab == "invoices";
        public bool FileReturns => FileTab == "returns";
        public bool FilePayments => FileTab == "payments";
        /// <summary>ترقيم قائمة الموردين (20/صفحة) من النتيجة المحمّلة.</summary>
        public PagerVm SupplierPager { get; }
        /// <summary>ترقيم حركات ملف المورد (20/صفحة) من الخادم.</summary>
        public PagerVm MovesPager { get; }

        public string PaymentsCountText => File == null ? "" : Fmt.Count(File.PaymentsCount);
        /// <summary>تسلسل: المخزون ‹ المشتريات والموردون ‹ الاسم (work-surface 1149).</summary>
        public string SupplierCrumb => File == null ? "" : "المخزون ‹ المشتريات والموردون ‹ " + File.Supplier.Name;
        /// <summary>
        /// False while IsBusy is true, so the empty state is not shown during a load.
        /// </summary>
        public bool HasNoSuppliers => SupplierRows.Count == 0 && !IsBusy;

        /// <summary>حوار الدفع في التدرج (work-surface 1169–1172): مبلغ + طريقة + صندوق DZD.</summary>
        [ObservableProperty] private bool paying;
        [ObservableProperty] private string payAmount = "";
        [ObservableProperty] private string payMethod = "Transfer";
        public bool IsCheque => PayMethod == "Cheque";

        /// <summary>
        /// IsCheque is computed, so it has to be raised when the method changes.
        /// </summary>
        partial void OnPayMethodChanged(string value) => OnPropertyChanged(nameof(IsCheque));
        [ObservableProperty] private string payCheque = "";
        [ObservableProperty] private CashBoxDto payBox;
        public ObservableCollection<CashBoxDto> Boxes { get; } = new();

        // إضافة مورد جديد (work-surface 1205، 1213 — عتبة DZ-PU-10: الرمز تلقائي)
        [ObservableProperty] private SupplierFormViewModel supplierForm;
        /// <summary>حفظ ناجح: أغلق الحوار وافتح ملف المورد في تبويب الموردين وحدّث القائمة والملخص.</summary>
        private void OnSupplierSaved(SupplierFile f)
        {
            // Read before SupplierForm is cleared on the next line, which would lose IsNew.
            var wasNew = SupplierForm?.IsNew == true;
            SupplierForm = null;
            var toast = (wasNew ? "أُضيف المورد " + f.Supplier.Name + " برمز " + f.Supplier.Code + "." : "حُفظت بيانات المورد.");
            // When the tab is already "suppliers", no tab reload happens here; the list refresh
            // comes from ReloadSuppliersOnAsync instead.
            if (Tab != "suppliers") Tab = "suppliers"; // OnTabChanged يفتح صفحة أولى نظيفة من الخادم
            ReloadSuppliersOnAsync(f.Supplier.Id, toast);
        }

        private async Task ReloadSuppliersOnAsync(Guid id, string toast)
        {
            // Order matters: OpenSupplierPageAsync clears Toast, so the toast is set after it
            // returns. Then the list and the summary are refreshed to include the saved supplier.
            await OpenSupplierPageAsync(id);
            Toast = toast; // الإشعار بعد الفتح: OpenSupplierPageAsync يمسح الإشعارات (1257)
            await SearchSuppliersAsync(supplierTyping.Now());
            await LoadSummaryAsync();
        }

        [ObservableProperty] private bool supplierOpen; // تدرج الملف بدلاً من القائمة

        /// <summary>تبديل الملف لا يعيد تحميل التبويب الثابت فوراً (يحمّله LoadFileAsync).</summary>
        private bool skipTabReload;

        /// <summary>صفحة الملف: تصفير إشعارات الصفحة السابقة، والتبويب «الحركات» مرة واحدة (work-surface 1258).</summary>
        private async Task OpenSupplierPageAsync(Guid id)
        {
            Toast = null;
            Error = null;
            // The flag stops OnFileTabChanged from starting its own load, because LoadFileAsync
            // below loads the moves tab itself.
            if (FileTab != "moves") { skipTabReload = true; FileTab = "moves"; skipTabReload = false; }
            MovesPager.Reset();
            // Reopening the same supplier keeps its old file visible while it reloads; a different
            // supplier clears it first.
            if (File?.Supplier.Id != id) File = null;
            SupplierOpen = true;
            await LoadFileAsync(id);
        }

        /// <summary>فاتورة جديدة مرتبطة مباشرة بهذا المورد (work-surface 1136، 1257).</summary>
        [RelayCommand]
        private void InvoiceForSupplier()
        {
            if (File == null) return;
            shell.Push(new PurchaseInvoiceViewModel(shell, null, true, File.Supplier));
        }

        [RelayCommand]
        private Task PrintSupplier() => File == null ? Task.CompletedTask : shell.PrintAsync("supplier", File.Supplier.Id);

        [RelayCommand] private void SetPayMethod(string m) => PayMethod = m;

        /// <summary>
        /// StartPay pre-fills PayAmount with the full balance through PWords.Plain when the balance
        /// is positive, and leaves it empty otherwise. Paying is toggled, so the same command opens
        /// and closes the dialog.
        /// </summary>
        [RelayCommand]
        private void StartPay()
        {
            // تبديل الحالة مع تعبئة مقترح = المبلغ المستحق كاملاً (work-surface 1169)
            PayAmount = File?.Supplier.Balance is > 0 ? PWords.Plain(File.Supplier.Balance) : "";
            Paying = !Paying;
        }

        [RelayCommand]
        private Task PayAsync() => RunAsync(async () =>
        {
            // Returns without a message when no DZD box was loaded, which leaves PayBox null.
            if (File == null || PayBox == null) return;
            var amount = Num.Parse(PayAmount);
            // Both an unparsable amount (null) and a zero or negative one end with the same error.
            if (amount is null or <= 0) { Error = "أدخل المبلغ."; return; }
            // The cheque number is sent only for the "Cheque" method. The voucher is tied to the
            // open supplier.
            var vd = await shell.Api.PostAsync<VoucherDto>("api/finance/vouchers",
                new CreateVoucherRequest { Kind = "Payment", CashBoxId = PayBox.Id, Amount = amount.Value,
                    Category = "تسديد مورد", Method = PayMethod, ChequeNo = IsCheque ? PayCheque : null,
                    SupplierId = File.Supplier.Id, Description = "تسديد للمورد " + File.Supplier.Name });
            Toast = "أُرسل سند الصرف " + vd.No + " (" + Fmt.Money(amount.Value) + ") للمدير المالي. يُنقص من المستحق عند اعتماده.";
            Paying = false;
            // LoadFileAsync also sets Paying to false, and it refreshes the balance shown in the
            // file.
            await LoadFileAsync(File.Supplier.Id); // يُعاد تحميل الملف
        });

        /// <summary>فتح مستند الحركة: فاتورة شراء أو مرتجع.</summary>
        [RelayCommand]
        private void OpenMove(MoveRowVm m)
        {
            // Moves without a document id cannot be opened. Kinds other than Purchase and Return,
            // such as payments, open nothing.
            if (m.M.DocId == null) return;
            if (m.M.Kind == "Purchase") shell.Push(new PurchaseDetailViewModel(shell, m.M.DocId.Value));
            else if (m.M.Kind == "Return") shell.Push(new PurchaseReturnViewModel(shell, returnId: m.M.DocId.Value));
        }

        private async Task LoadFileAsync(Guid id)
        {
            // Each call takes a new sequence number. A response that comes back after a later call
            // has started is discarded below.
            var seq = ++fileSeq;
            try
            {
                // The moves tab maps to an empty kind, so the server returns moves of every kind.
                var kind = FileTab switch { "invoices" => "Purchase", "returns" => "Return", "payments" => "Payment", _ => "" };
                var f = await shell.Api.GetAsync<SupplierFile>($"api/suppliers/{id}?page={MovesPager.Page}&size={MovesPager.PageSize}&kind={kind}");
                if (seq != fileSeq) return; // ضغطة فتح أحدث سبقت هذا الجلب
                Paying = false;
                File = f;
                // Page and total come from the server's answer, not from the requested values.
                MovesPager.Set(f.Page, f.MovesTotal);
                FillMoves();
                // An empty property name refreshes every computed property that depends on File,
                // such as the counts, contact lines and the breadcrumb.
                OnPropertyChanged(string.Empty); // الحساب والعدّ
            }
            catch (ApiException ex) { Error = ex.Message; }
        }

        private int fileSeq; // عدّاد تسلسل الفتح ضد استجابات متداخلة

        /// <summary>رأس قسم «N وما قبلها» فوق الحركات المنقولة من يمن سوفت.</summary>
        private void FillMoves()
        {
            Moves.Clear();
            if (File == null) return;
            string kind = FileTab switch { "invoices" => "Purchase", "returns" => "Return", "payments" => "Payment", _ => null };
            // On pages after the first, earlier non-legacy moves are assumed to exist, so a legacy
            // section starting at the top of this page still shows its divider.
            var shownTransactional = MovesPager.Page > 1;
            var header = false;
            foreach (var mv in File.Moves.Where(m => kind == null || m.Kind == kind))
            {
                var vm = new MoveRowVm(mv);
                if (!mv.Legacy) shownTransactional = true;
                else if (!header)
                {
                    // Only the first legacy move gets the section header, labelled with the first
                    // four characters of its Date string.
                    vm.Header = mv.Date.Substring(0, 4) + " وما قبلها · من يمن سوفت";
                    // The divider shows only if a non-legacy move came before it, or if this is
                    // not the first page.
                    vm.ShowHeader = shownTransactional;
                    header = true;
                }
                Moves.Add(vm);
            }
        }

        /// <summary>مورد جديد من القائمة (work-surface 1213).</summary>
        [RelayCommand]
        private void NewSupplier() => SupplierForm = new SupplierFormViewModel(shell, null, null, false, OnSupplierSaved, () => SupplierForm = null);

        /// <summary>تعديل بيانات المورد من الملف (work-surface 1235-1244).</summary>
        [RelayCommand]
        private void EditSupplier()
        {
            if (File == null) return;
            SupplierForm = new SupplierFormViewModel(shell, File.Supplier, null, false, OnSupplierSaved, () => SupplierForm = null);
        }

        /// <summary>صورة من البطاقة: «الكل / مستحقات غير مسدّدة / اشتريت خلال هذه السنة» (work-surface 1294).</summary>
        [RelayCommand] private void SetSupplierFilter(string key) => SupplierFilterKey = key;
        public bool FilterAll => SupplierFilterKey == "all";
        public bool FilterOwed => SupplierFilterKey == "owed";
        public bool FilterYear => SupplierFilterKey == "year";

        // أدوات قائمة الموردين (جدول C.3 رقم 6): بحث بالاسم/الرمز/الهاتف/س.ت/ر.ج — 200ms من الخادم
        private List<SupplierDto> suppliers = new();
        /// <summary>
        /// Separate from the row-loading Typing, so supplier searches and invoice row loads keep
        /// independent tickets.
        /// </summary>
        private readonly Typing supplierTyping = new(200);
        [ObservableProperty] private string suppliersFooter = "";
        private async Task SearchSuppliersAsync(Typing.Ticket ticket)
        {
            try
            {
                // "all" is sent as an empty filter; "owed" and "year" are passed through
                // unchanged.
                var filterKey = SupplierFilterKey == "all" ? "" : SupplierFilterKey;
                var res = await shell.Api.GetAsync<List<SupplierDto>>($"api/suppliers?q={Num.Q(SupplierQuery)}&filter={filterKey}");
                if (!ticket.Current) return; // بحث أحدث سبق هذا الجلب
                suppliers = res;
                // Keeps the current page but updates the count. The next line falls back to page 1
                // when the narrowed result no longer reaches that page.
                SupplierPager.Set(SupplierPager.Page, res.Count);
                if (SupplierPager.Skip >= res.Count) SupplierPager.Reset(); // ضيّق البحث إلى صفحة خارج المدى
                FillSupplierPage();
                // Only positive balances count toward the amount owed, so suppliers with a credit
                // do not lower the footer total.
                var total = res.Sum(s => Math.Max(0, s.Balance));
                SuppliersFooter = string.IsNullOrWhiteSpace(SupplierQuery)
                    ? Fmt.Count(res.Count) + " مورد · المستحق لهم: " + Fmt.Money(total)
                    : Fmt.Count(res.Count) + " مورد يطابق «" + SupplierQuery.Trim() + "» · المستحق لهم: " + Fmt.Money(total);
                // The three filter flags are raised only after results arrive, so the selected
                // chip changes together with the list.
                foreach (var n in new[] { nameof(FilterAll), nameof(FilterOwed), nameof(FilterYear) }) OnPropertyChanged(n);
            }
            catch (ApiException ex) { Error = ex.Message; }
        }

        /// <summary>صفحة الموردين من النتيجة المحمّلة كلّها.</summary>
        private void FillSupplierPage()
        {
            SupplierRows.Clear();
            // Cuts the current page out of the full loaded list using the pager's Skip and
            // PageSize.
            foreach (var s in suppliers.Skip(SupplierPager.Skip).Take(SupplierPager.PageSize)) SupplierRows.Add(new SupplierRowVm(s));
            OnPropertyChanged(nameof(HasNoSuppliers));
        }

        [RelayCommand] private Task OpenSupplierAsync(SupplierRowVm s) => OpenSupplierPageAsync(s.S.Id);

        /// <summary>العودة من ملف المورد إلى قائمة الموردين.</summary>
        [RelayCommand]
        private void BackToSuppliers()
        {
            // The list and the pager are not reset, so the user returns to the same filtered page.
            // The search is then rerun to pick up any changes.
            SupplierOpen = false; // قائمة الموردين المصفاة مع صفحتها السابقة (work-surface 1252)
            Paying = false;
            File = null;
            Toast = null; // الإشعار إقرار شاشته (work-surface 1134)
            SearchSuppliersAsync(supplierTyping.Now());
        }

        [RelayCommand] private void SetFileTab(string t) => FileTab = t;

        [RelayCommand]
        private void NewInvoice()
        {
            shell.Push(new PurchaseInvoiceViewModel(shell, null, true, null));
        }

        /// <summary>مرتجع شراء جديد، مرتبط بالمورد المفتوح إن وُجد (work-surface 1111، 1277).</summary>
        [RelayCommand]
        private void NewReturn()
        {
            // Passes the open supplier when a file is shown, and null otherwise.
            shell.Push(new PurchaseReturnViewModel(shell, supplier: File?.Supplier));
        }

        [RelayCommand]
        private void OpenRow(PurchaseRowVm r)
        {
            // Drafts reopen in the invoice editor for further changes; every other status opens
            // the read-only detail view.
            if (r.Row.Status == "Draft") shell.Push(new PurchaseInvoiceViewModel(shell, r.Row.Id, false, null));
            else shell.Push(new PurchaseDetailViewModel(shell, r.Row.Id));
        }

        [RelayCommand]
        private void OpenReturn(ReturnRowVm r) => shell.Push(new PurchaseReturnViewModel(shell, r.R.PurchaseId, returnId: r.R.Id));

        private readonly Typing typing = new(200);

        private async Task InitAsync()
        {
            await RunAsync(async () =>
            {
                // Boxes are loaded only with the voucher permission, and only DZD boxes are kept.
                if (CanPay)
                    foreach (var c in (await shell.Api.GetAsync<CashSummary>("api/finance/boxes")).Boxes.Where(b => b.Currency == "DZD")) Boxes.Add(c);
                // A bank box is preferred, then the first box. With no boxes the result is null
                // and PayAsync does nothing.
                PayBox = Boxes.FirstOrDefault(b => b.Kind == "Bank") ?? Boxes.FirstOrDefault();
                // Guid.Empty marks the "all" entry, which LoadRowsAsync turns into no warehouse
                // filter. The same applies to the supplier entry below.
                WarehouseChoices.Add(new WarehouseDto { Id = Guid.Empty, Name = "كل المخازن", ShopName = "كل المخازن" });
                foreach (var w in await shell.Api.GetAsync<List<WarehouseDto>>("api/purchases/warehouses")) WarehouseChoices.Add(w);
                SupplierChoices.Add(new SupplierDto { Id = Guid.Empty, Name = "كل الموردين" });
                foreach (var sup in (await shell.Api.GetAsync<List<SupplierDto>>("api/suppliers")).OrderBy(s => s.Name)) SupplierChoices.Add(sup);
            });
            await LoadSummaryAsync();
            // This is the first load of the starting tab, because the constructor set the tab
            // without firing OnTabChanged.
            await LoadTabAsync();
        }

        private async Task LoadSummaryAsync()
        {
            try { Summary = await shell.Api.GetAsync<PurchaseSummary>("api/purchases/summary"); }
            catch (ApiException ex) { Error = ex.Message; }
        }

        /// <summary>
        /// Both invoices and drafts go through LoadRowsAsync; it picks the status from IsDrafts.
        /// </summary>
        private Task LoadTabAsync() => Tab switch
        {
            "returns" => LoadReturnsAsync(),
            "suppliers" => SearchSuppliersAsync(supplierTyping.Now()),
            _ => LoadRowsAsync(typing.Now()),
        };

        [RelayCommand] private void SetTab(string t) => Tab = t;

        private async Task LoadRowsAsync(Typing.Ticket ticket)
        {
            try
            {
                // Only the start date is used; Range always returns null as its second element.
                var (from, _) = Range();
                // Each optional parameter ends with "&". Supplier and warehouse are passed as
                // null, and so left to Num.Id, when unset or set to the Guid.Empty "all" entry.
                var path = $"api/purchases/rows?status={(IsDrafts ? "drafts" : "")}&q={Num.Q(Query)}&page={Page}&" +
                    Num.Id("supplierId", SupplierFilter != null && SupplierFilter.Id != Guid.Empty ? SupplierFilter.Id : (Guid?)null) +
                    Num.Id("warehouseId", WarehouseFilter != null && WarehouseFilter.Id != Guid.Empty ? WarehouseFilter.Id : (Guid?)null) + (from == null ? "" : $"from={from}&");
                var data = await shell.Api.GetAsync<PurchaseRowsPage>(path);
                if (!ticket.Current) return;
                Rows.Clear();
                foreach (var r in data.Items) Rows.Add(new PurchaseRowVm(r));
                Total = data.Total; Sum = data.Sum;
                // These properties are computed rather than generated, so they are raised by hand
                // after Rows, Total and Sum change.
                foreach (var p in new[] { nameof(RangeText), nameof(CountText), nameof(CanPrev), nameof(CanNext), nameof(HasNoRows) }) OnPropertyChanged(p);
            }
            catch (ApiException ex) { Error = ex.Message; }
        }

        /// <summary>
        /// The returns tab pages its own list; the suppliers tab uses SupplierPager instead of
        /// these commands.
        /// </summary>
        [RelayCommand] private void PrevPage() { if (CanPrev) { Page--; if (Tab == "returns") LoadReturnsAsync(); else LoadRowsAsync(typing.Now()); } }
        [RelayCommand] private void NextPage() { if (CanNext) { Page++; if (Tab == "returns") LoadReturnsAsync(); else LoadRowsAsync(typing.Now()); } }

        private async Task LoadReturnsAsync()
        {
            try
            {
                // Unlike row loads this takes no ticket, so every response that arrives is
                // applied.
                var data = await shell.Api.GetAsync<PagedResult<PurchaseReturnDto>>($"api/purchase-returns?page={Page}");
                Returns.Clear();
                foreach (var r in data.Items) Returns.Add(new ReturnRowVm(r));
                // Total is set as well so the shared paging properties also work on the returns
                // tab.
                ReturnsTotal = data.Total; Total = data.Total;
                foreach (var p in new[] { nameof(RangeText), nameof(CanPrev), nameof(CanNext) }) OnPropertyChanged(p);
            }
            catch (ApiException ex) { Error = ex.Message; }
        }

        private (string, string) Range()
        {
            var today = DateTime.Today;
            // "30" means the last 30 days up to today, "month" the first of this month, and "year"
            // January 1st. Any other key gives no start date.
            DateTime? from = Period.Key switch
            {
                "30" => today.AddDays(-30),
                "month" => new DateTime(today.Year, today.Month, 1),
                "year" => new DateTime(today.Year, 1, 1),
                _ => (DateTime?)null,
            };
            return (from?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), null);
        }

        /// <summary>
        /// Example: Page 2 with Total 45 gives (2-1)*30+1 = 31 and min(60, 45) = 45, so "31 – 45 من
        /// 45".
        /// </summary>
        public string RangeText => Total == 0 ? "لا فواتير" : $"{(Page - 1) * PageSize + 1} – {Math.Min(Page * PageSize, Total)} من {Fmt.Count(Total)}";
        public string CountText => Fmt.Count(Total) + " فاتورة · " + Fmt.Money(Sum);
        public bool CanPrev => Page > 1;
        /// <summary>
        /// With Total 45, page 1 allows next (30 &lt; 45) and page 2 does not (60 is not less than
        /// 45).
        /// </summary>
        public bool CanNext => Page * PageSize < Total;
        public bool HasNoRows => Rows.Count == 0 && !IsBusy;
    }
}
