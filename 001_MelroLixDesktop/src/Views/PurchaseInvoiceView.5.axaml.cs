using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

/// <summary>شاشة فاتورة المشتريات.</summary>
public partial class PurchaseInvoiceView : UserControl
{
    public PurchaseInvoiceView() { InitializeComponent(); }

    /// <summary>
    /// The cast throws if DataContext is null or is not this view model.
    /// </summary>
    private PurchaseInvoiceViewModel ViewModel => (PurchaseInvoiceViewModel)DataContext!;

    private DispatcherTimer? _saveTimer;

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // التركيز في السطر الجديد (بعد اكتمال الترتيب)
        ViewModel.Lines.CollectionChanged += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            // Background priority lets the list finish updating before scrolling. The count check
            // avoids indexing an empty list.
            if (ViewModel.Lines.Count > 0)
                LinesList.ScrollIntoView(ViewModel.Lines[^1]);
        }, DispatcherPriority.Background);
        ViewModel.PropertyChanged += (_, pe) =>
        {
            // Clearing the selection brings the last line back into view.
            if (pe.PropertyName == nameof(ViewModel.SelectedLine)
                && ViewModel.SelectedLine is null
                && ViewModel.Lines.Count > 0)
                Dispatcher.UIThread.Post(() =>
                    LinesList.ScrollIntoView(ViewModel.Lines[^1]), DispatcherPriority.Background);

            if (pe.PropertyName == nameof(ViewModel.SelectedLine) && ViewModel.SelectedLine is not null)
            {
                // The list is captured now, so the posted scroll uses the offers of the line that
                // was just selected.
                var ofL = ViewModel.SelectedLine.OffersDetailed;
                if (ofL.Count > 0) Dispatcher.UIThread.Post(() => OffersList.ScrollIntoView(ofL[0]), DispatcherPriority.Background);
            }
            if (pe.PropertyName == nameof(ViewModel.OfferInput) && !string.IsNullOrEmpty(ViewModel.OfferInput)
                && ViewModel.SelectedLine is { } selL && selL.OffersDetailed.Count > 0)
                Dispatcher.UIThread.Post(() => OffersList.ScrollIntoView(selL.OffersDetailed[0]), DispatcherPriority.Background);
            if (pe.PropertyName == nameof(ViewModel.BreakdownVisible))
            {
                OffersSection.IsVisible = ViewModel.BreakdownVisible;
                // Focus moves to the quantity box only when the section is shown and maximized.
                if (ViewModel.BreakdownVisible && ViewModel.OffersMaximized)
                    Dispatcher.UIThread.Post(() => OfferQtyBox.Focus(), DispatcherPriority.Background);
            }

            // إغلاق العروض المتقدّمة → طيّ القائمة والتركيز على حقل الكمية
            if (pe.PropertyName == nameof(ViewModel.IsAdvancedOffersOpen) && ViewModel.IsAdvancedOffersOpen == false)
                Dispatcher.UIThread.Post(() => { CollapseOffersList(); OfferQtyBox.Focus(); }, DispatcherPriority.Background);

            if (pe.PropertyName == nameof(ViewModel.OffersMaximized))
                Dispatcher.UIThread.Post(() =>
                {
                    if (ViewModel.OffersMaximized)
                    {
                        ExpandOffersList();
                        OfferQtyBox.Focus();
                    }
                    else OffersList.Height = 110; // العودة إلى الحجم المدمج
                }, DispatcherPriority.Background);
            if (pe.PropertyName == nameof(ViewModel.DefaultsVisible))
            {
                DefaultsSection.IsVisible = ViewModel.DefaultsVisible;
                if (ViewModel.DefaultsVisible)
                    Dispatcher.UIThread.Post(() => DefaultPriceBox.Focus(), DispatcherPriority.Background);
            }

            if (pe.PropertyName == nameof(ViewModel.Lines))
            {
                ViewModel.Lines.CollectionChanged += (_, _) => UpdateColTotals();
                UpdateColTotals();
            }
        };
        UpdateColTotals();
        // تهيئة نافذة الحفظ مسبقاً حتى لا تتجمّد الواجهة عند فتحها
        Dispatcher.UIThread.Post(() => { new SaveTemplateWindow(); }, DispatcherPriority.Background);

        // الفرع بلا مخزن افتراضي → افتح نافذة الإعداد
        if (!ViewModel.SelectingBranch && ViewModel.SelectedBranch is { } b
            && string.IsNullOrWhiteSpace(b.DefaultDrugStoreId))
            Dispatcher.UIThread.Post(() => OpenBasePopup(), DispatcherPriority.Background);

        // الفرع بلا حساب بنكي افتراضي → افتح نافذة إعداد الدفع
        if (!ViewModel.SelectingBranch && ViewModel.SelectedBranch is { } mb
            && string.IsNullOrWhiteSpace(mb.DefaultBankAccountId))
            Dispatcher.UIThread.Post(() => OpenPaymentPopup(), DispatcherPriority.Background);

        // فحص دوري كل 30 ث.
        _saveTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        _saveTimer.Tick += (_, _) =>
        {
            // Joining with a space gives " " when both warnings are empty, and IsNullOrWhiteSpace
            // treats that as no warning. For example, "" and "" join to " ", so nothing is saved.
            var w2 = string.Join(" ", ViewModel.ExpiryWarnings, ViewModel.MarginWarnings);
            // Auto-save applies only to these three payment method codes, and only when a warning
            // exists.
            if (!string.IsNullOrWhiteSpace(w2)
                && ViewModel.Header.PaymentMethodCode is "Cash" or "Instapay" or "WalletTransfer")
            {
                ViewModel.SaveCommand.Execute(null);
                // Runs after Save is requested and only fills an empty name, so a name the user
                // typed is never overwritten.
                if (string.IsNullOrWhiteSpace(ViewModel.SaveTemplateName))
                    ViewModel.SaveTemplateName = w2;
            }
            // تنبيه تلقائي لحجز منتهي في الخلفية (مرة كل 30 ث)
            if (ViewModel.ActiveDraft is { } d && d.ReservedUntilUtc.HasValue)
            {
                // Zero or negative means the reservation has expired. DemandUpdateRequired stops
                // the dialog from reopening on every tick, and drafts with no lines are skipped.
                var rem = d.ReservedUntilUtc.Value - DateTimeOffset.UtcNow;
                if (rem <= TimeSpan.Zero && !d.DemandUpdateRequired && d.Lines.Count > 0)
                    _ = ViewModel.OpenDemandUpdateCommand.ExecuteAsync(null);
            }
        };
        _saveTimer.Start();
        // Removing the handler before adding it keeps a single subscription if the view loads more
        // than once.
        App.Api.StartKeepalive(); App.KeepaliveError -= OnKeepaliveError; App.KeepaliveError += OnKeepaliveError;

        // سحب وإفلات صفوف الدفعات
        BatchGrid.AddHandler(Avalonia.Input.DragDrop.DragOverEvent, (_, ev) => ev.DragEffects = Avalonia.Input.DragDropEffects.Move, Avalonia.Interactivity.RoutingStrategies.Bubble);
        BatchGrid.AddHandler(Avalonia.Input.DragDrop.DropEvent, (_, ev) => ev.DragEffects = Avalonia.Input.DragDropEffects.Move, Avalonia.Interactivity.RoutingStrategies.Bubble);

        // Input priority runs ahead of the Background posts queued above, so the first focus lands
        // before the setup popups open.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            if (ViewModel.SelectingBranch) BranchCombo.Focus();
            else NameBox.Focus();
        }, Avalonia.Threading.DispatcherPriority.Input);
    }

    /// <summary>عرض رسالة خطأ تجديد الحجز + فتح تحديث الطلب إن انتهى الحجز.</summary>
    private void OnKeepaliveError(string msg)
    {
        StatusText.Text = msg;
        // Same expiry check as the timer, so a failed keepalive opens the demand update at once
        // instead of waiting up to 30 s.
        if (ViewModel.ActiveDraft is { } d && d.ReservedUntilUtc.HasValue
            && d.ReservedUntilUtc.Value - DateTimeOffset.UtcNow <= TimeSpan.Zero && !d.DemandUpdateRequired && d.Lines.Count > 0)
            _ = ViewModel.OpenDemandUpdateCommand.ExecuteAsync(null);
    }

    // إعطاء الزر تركيز لوحة المفاتيح عند الضغط
    private void Control_AddHandler(object? sender, RoutedEventArgs e)
    {
        if (sender is Button b) b.Focus();
    }

    /// <summary>
    /// Starts at -1 so the first call never matches a real count (0 or more), and the first
    /// relayout always runs.
    /// </summary>
    private int _lastHeaderCount = -1;
    public void UpdateColTotals()
    {
        var r = ViewModel.Lines.Count;
        // تغيّر عدد الأسطر → إعادة ضبط عرض الجدول لإجبار إعادة التخطيط
        if (r != _lastHeaderCount && LinesList?.Bounds.Width > 100)
        {
            _lastHeaderCount = r;
            // Setting the width to the list's measured width and then back to NaN (auto) forces
            // the grid to lay out again. The grid still ends up auto-sized, so neither assignment
            // can be dropped.
            BatchGrid.Width = LinesList.Bounds.Width;
            BatchGrid.Width = double.NaN;
        }
    }

    /// <summary>قالب عنصر نتيجة البحث عن صنف.</summary>
    private IDataTemplate SearchResultTemplate => new FuncDataTemplate<object>((_, _) => BuildSearchResultItem());

    private Button BuildSearchResultItem()
    {
        var item = new Button
        {
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0, 0, 0, 1),
            CornerRadius = new CornerRadius(0),
            FontWeight = FontWeight.Normal,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };
        item[TemplatedControl.BorderBrushProperty] = this.FindResource("Line2");
        item.Bind(TemplatedControl.BackgroundProperty, new Binding("IsSelected") { Converter = PConv.SelectedBg });
        // The button's DataContext is the search result, so the command is taken from the
        // enclosing UserControl's DataContext.
        item.Bind(Button.CommandProperty, new Binding("DataContext.SelectSearchResultCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // An empty binding passes the search result itself as the command parameter.
        item.Bind(Button.CommandParameterProperty, new Binding());

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("56,2.1*,0.8*,1.8*,0.9*"),
            Height = 64,
        };
        item.Content = grid;

        // أيقونة الصنف
        var icon = new Icon { Kind = "package", Width = 17, Height = 17 };
        icon[Icon.ForegroundProperty] = this.FindResource("Primary");
        var iconBox = new Border
        {
            Width = 36,
            Height = 36,
            CornerRadius = new CornerRadius(9),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = icon,
        };
        iconBox[Border.BackgroundProperty] = this.FindResource("Blue50");
        grid.Children.Add(iconBox);

        // الاسم والرمز
        var nameStack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0),
        };
        Grid.SetColumn(nameStack, 1);
        var nameText = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        nameStack.Children.Add(nameText);
        var codeText = new TextBlock
        {
            FlowDirection = FlowDirection.LeftToRight,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        codeText.Bind(TextBlock.TextProperty, new Binding("Barcode"));
        codeText.Classes.Add("small");
        nameStack.Children.Add(codeText);
        grid.Children.Add(nameStack);

        // الرصيد
        var stockText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0),
        };
        Grid.SetColumn(stockText, 2);
        stockText.Bind(TextBlock.TextProperty, new Binding("StockText"));
        stockText.Bind(TextBlock.ForegroundProperty, new Binding("StockBrush"));
        grid.Children.Add(stockText);

        // التكلفة
        var costStack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0),
        };
        Grid.SetColumn(costStack, 3);
        var costText = new TextBlock { FontWeight = FontWeight.Bold };
        costText.Bind(TextBlock.TextProperty, new Binding("CostText"));
        costStack.Children.Add(costText);
        var costNote = new TextBlock();
        costNote.Bind(TextBlock.TextProperty, new Binding("CostNote"));
        costNote.Classes.Add("small");
        costStack.Children.Add(costNote);
        grid.Children.Add(costStack);

        // تلميح الإضافة للعنصر المحدد
        var hintStack = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0),
        };
        Grid.SetColumn(hintStack, 4);
        // The Enter hint appears only on the selected result.
        hintStack.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        var hintText = new TextBlock
        {
            Text = "Enter للإضافة",
            FontWeight = FontWeight.Bold,
            FontSize = 12,
        };
        hintText[TextBlock.ForegroundProperty] = this.FindResource("Primary");
        hintStack.Children.Add(hintText);
        grid.Children.Add(hintStack);

        return item;
    }
}
