/*
 * Builds its dot and text once and restyles them in Update whenever Status, Text or ShowDot
 * changes. Colors matches the key case-insensitively to a foreground and background hex pair, and
 * Label matches it to default wording. Both treat a null key like an unknown one: grey colours and
 * no default wording.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;

namespace MelroLix.Desktop.Controls
{
    /// <summary>
    /// A status pill: an optional dot and a text, coloured from the status key. Keys are status
    /// names (Approved, Late, Pending…) or tone names (blue, gold, grey…); unknown keys are grey.
    /// </summary>
    public class StatusBadge : Border
    {
        /// <summary>
        /// The key that picks both the colours and, when Text is unset, the default wording.
        /// </summary>
        public static readonly StyledProperty<string?> StatusProperty =
            AvaloniaProperty.Register<StatusBadge, string?>(nameof(Status));
        public static readonly StyledProperty<string?> TextProperty =
            AvaloniaProperty.Register<StatusBadge, string?>(nameof(Text));
        /// <summary>
        /// The dot is shown unless a view turns it off.
        /// </summary>
        public static readonly StyledProperty<bool> ShowDotProperty =
            AvaloniaProperty.Register<StatusBadge, bool>(nameof(ShowDot), true);

        /// <summary>
        /// These two children live as long as the badge; Update changes only their properties and
        /// never replaces them.
        /// </summary>
        private readonly Ellipse dot = new() { Width = 6, Height = 6, VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock label = new() { FontSize = 12, FontWeight = FontWeight.SemiBold, VerticalAlignment = VerticalAlignment.Center };

        public string? Status { get => GetValue(StatusProperty); set => SetValue(StatusProperty, value); }
        public string? Text { get => GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool ShowDot { get => GetValue(ShowDotProperty); set => SetValue(ShowDotProperty, value); }

        public StatusBadge()
        {
            // A radius far larger than any badge height rounds both ends fully, giving a pill
            // shape at any size.
            CornerRadius = new CornerRadius(999);
            Padding = new Thickness(9, 3);
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Center;
            Child = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Children = { dot, label } };
            // Runs once here so a badge with nothing set still gets grey colours; Status is null
            // at this point, so Colors falls to its default case.
            Update();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // Only these three properties change what Update draws, so any other property change
            // skips the restyle.
            if (change.Property == StatusProperty || change.Property == TextProperty || change.Property == ShowDotProperty)
                Update();
        }

        private void Update()
        {
            var (fg, bg) = Colors(Status);
            Background = Brush.Parse(bg);
            // The dot and the text share one brush, so they always match.
            label.Foreground = dot.Fill = Brush.Parse(fg);
            // Explicit Text wins, then the default wording, then the raw key: Status "Late" with
            // no Text shows the late wording in red; "matched" has no wording, so it shows
            // "matched" itself, in green.
            label.Text = Text ?? Label(Status) ?? Status;
            dot.IsVisible = ShowDot;
        }

        /// The words for a status key, where the view gives no text of its own.
        private static string? Label(string? key) => key?.ToLowerInvariant() switch
        {
            "approved" => "معتمد", "pending" => "بانتظار الاعتماد", "rejected" => "مرفوض", "cancelled" => "ملغى",
            "draft" => "مسودة", "late" => "متأخر", "absent" => "غائب", "present" => "حاضر", "leave" or "onleave" => "في إجازة",
            "paid" => "مدفوع", "partiallypaid" => "مدفوع جزئياً", "due" => "مستحق", "regular" => "منتظم", "completed" => "مكتمل",
            "review" => "قيد المراجعة", "needsinfo" => "ينقصه وثائق", "open" => "مفتوح", "done" => "منجز", "received" => "مستلم",
            "sent" => "مُرسل", "intransit" => "في الطريق", "ready" => "جاهز", "failed" => "فشل", "waiting" => "في الانتظار",
            "instock" => "متوفر", "held" => "أمانة", "sold" => "بيعت", "lost" => "مفقود", "posted" => "مرحّل", "upcoming" => "قادم",
            "awaitingpost" => "بانتظار البريد",
            _ => null,
        };

        /// (text, background) for a key.
        private static (string fg, string bg) Colors(string? key) => key?.ToLowerInvariant() switch
        {
            "approved" or "matched" or "received" or "paid" or "completed" or "regular" or "ready" or "ok"
                or "good" or "green" or "done" or "collected" or "present" or "active" or "instock"
                => ("#15803D", "#E5F4EA"),
            "late" or "rejected" or "cancelled" or "failed" or "bad" or "danger" or "red" or "absent"
                or "lost" or "unavailable" or "overdue"
                => ("#CF3A2C", "#FCEAE7"),
            "pending" or "partiallypaid" or "partial" or "rescheduled" or "warn" or "gold" or "waiting"
                or "review" or "needsinfo" or "held"
                => ("#B8740B", "#FBF1DE"),
            "sent" or "awaitingpost" or "due" or "open" or "blue" or "pulling" or "intransit" or "sold"
                => ("#14417E", "#E7EDF8"),
            _ => ("#7A8498", "#EEF1F5"),
        };
    }
}
