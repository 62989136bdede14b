/*
 * Hand-drawn Avalonia controls for charts, rings, bars and decorations, plus an attached behaviour
 * that accepts dropped files. The chart, ring and bar controls turn a value or a list of weights
 * into arc or rectangle lengths proportional to each item's share of the total. They mark their
 * data properties as affecting render, so a change redraws them. The step marker instead restyles
 * its two child visuals whenever its number, current step or title changes. The drop helper adds
 * drag-and-drop handlers to a control once a command is attached, reads each accepted file into
 * memory and hands the batch to that command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace MelroLix.Desktop.Controls
{
    /// قرص دائري متعدّد الشرائح — أطوال الشرائح بنسبة قيمها.
    public class DonutChart : Control
    {
        /// <summary>
        /// Each tuple is a slice value and a colour string that Brush.Parse must accept; slices
        /// with a zero or negative value are skipped when drawing.
        /// </summary>
        public static readonly StyledProperty<IReadOnlyList<(decimal value, string color)>?> SlicesProperty =
            AvaloniaProperty.Register<DonutChart, IReadOnlyList<(decimal value, string color)>?>(nameof(Slices));

        /// <summary>
        /// Stroke width of the ring, defaulting to 20; Render also pulls the radius inward by half
        /// this width so the stroke stays inside the bounds.
        /// </summary>
        public static readonly StyledProperty<double> ThicknessProperty =
            AvaloniaProperty.Register<DonutChart, double>(nameof(Thickness), 20.0);

        /// <summary>
        /// Changing Slices invalidates the visual so Render runs again.
        /// </summary>
        static DonutChart() => AffectsRender<DonutChart>(SlicesProperty);

        public DonutChart()
        {
            // يُرسم من اليسار لليمين بصرف النظر عن اتجاه واجهة النظام.
            FlowDirection = FlowDirection.LeftToRight;
        }

        public IReadOnlyList<(decimal value, string color)>? Slices
        {
            get => GetValue(SlicesProperty);
            set => SetValue(SlicesProperty, value);
        }

        public double Thickness
        {
            get => GetValue(ThicknessProperty);
            set => SetValue(ThicknessProperty, value);
        }

        public override void Render(DrawingContext ctx)
        {
            var slices = Slices;
            var total = slices?.Sum(s => s.value) ?? 0m;
            // The radius is measured to the stroke centre, e.g. a 120×100 control with Thickness
            // 20 gives r = 50 - 10 = 40, so the outer edge touches the shorter side.
            var r = Math.Min(Bounds.Width, Bounds.Height) / 2 - Thickness / 2;
            var c = new Point(Bounds.Width / 2, Bounds.Height / 2);

            // With no slices or a non-positive total, a single neutral full ring is drawn as an
            // empty state, which also avoids dividing by zero below.
            if (slices is null || total <= 0)
            {
                ctx.DrawEllipse(null, new Pen(Brush.Parse("#EEF1F6"), Thickness), c, r, r);
                return;
            }

            // Angles start at -π/2, the top of the circle, and grow clockwise because screen Y
            // points down.
            double start = -Math.PI / 2;
            foreach (var (v, col) in slices)
            {
                if (v <= 0) continue;
                var sweep = (double)(v / total) * Math.PI * 2;
                // A gap of at most 0.03 rad, and at most a quarter of the sweep, is split between
                // both ends of each arc; e.g. values 1 and 3 give sweeps of π/2 and 3π/2, each
                // trimmed by 0.015 rad at each end.
                var gap = Math.Min(0.03, sweep / 4);
                var from = start + gap / 2;
                var to = start + sweep - gap / 2;

                var g = new StreamGeometry();
                using (var gc = g.Open())
                {
                    gc.BeginFigure(new Point(c.X + r * Math.Cos(from), c.Y + r * Math.Sin(from)), false);
                    // The large-arc flag is set when the trimmed span exceeds π so big slices take
                    // the long way round; a lone slice covering the whole total still draws
                    // because the gap keeps its start and end points apart.
                    gc.ArcTo(new Point(c.X + r * Math.Cos(to), c.Y + r * Math.Sin(to)),
                             new Size(r, r), 0, (to - from) > Math.PI, SweepDirection.Clockwise);
                    gc.EndFigure(false);
                }
                ctx.DrawGeometry(null, new Pen(Brush.Parse(col), Thickness), g);
                // start advances by the untrimmed sweep, so gaps do not accumulate and the last
                // slice ends back at the top.
                start += sweep;
            }
        }
    }

    /// تاج زخرفيّ ذهبي.
    public class CrownMark : Control
    {
        /// <summary>
        /// Outline in a 32-unit design square, shared by every instance; Render scales it to the
        /// control size.
        /// </summary>
        private static readonly Geometry Crown = Geometry.Parse(
            "M5 22.5 3.5 11l6.2 4.6L16 6.5l6.3 9.1L28.5 11 27 22.5Z M5 24 h22 v3 h-22 Z");

        public CrownMark()
        {
            // الزخرفة تُرسم في موضعها من التصميم بصرف النظر عن اتجاه واجهة النظام.
            FlowDirection = FlowDirection.LeftToRight;
        }

        public override void Render(DrawingContext ctx)
        {
            var b = Math.Min(Bounds.Width, Bounds.Height);
            // Maps the 32-unit design to the shorter side of the bounds, e.g. a 48×40 control
            // draws at 40/32 = 1.25.
            var scale = b / 32.0;
            // Relative start and end points make the gradient run top to bottom over whatever area
            // the geometry fills.
            var gold = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
            };
            gold.GradientStops.Add(new GradientStop(Color.Parse("#FBE3A0"), 0));
            gold.GradientStops.Add(new GradientStop(Color.Parse("#E2B13C"), 0.55));
            gold.GradientStops.Add(new GradientStop(Color.Parse("#B8862A"), 1));

            // Matrices apply left to right here: the design is shifted up one unit first and then
            // scaled, so the shift is in design units.
            using (ctx.PushTransform(Matrix.CreateTranslation(0, -1) * Matrix.CreateScale(scale, scale)))
            {
                ctx.DrawGeometry(gold, null, Crown);
                var jewel = Brush.Parse("#F3D27A");
                // The three jewels use the same transformed design coordinates as the outline.
                ctx.DrawEllipse(jewel, null, new Point(3.5, 10), 1.7, 1.7);
                ctx.DrawEllipse(jewel, null, new Point(16, 5.3), 1.9, 1.9);
                ctx.DrawEllipse(jewel, null, new Point(28.5, 10), 1.7, 1.7);
            }
        }
    }

    /// نقش هندسي ذهبي شفاف كخلفية زخرفية (مربعات ومعينات ودوائر).
    public class GeoPattern : Control
    {
        public GeoPattern()
        {
            FlowDirection = FlowDirection.LeftToRight;
        }

        /// <summary>
        /// Tiles a 72-unit grid over the bounds plus one extra row and column; each tile gets a
        /// square, that square rotated 45° into a diamond, and a small circle, all around the tile
        /// centre.
        /// </summary>
        public override void Render(DrawingContext ctx)
        {
            const double step = 72;
            for (double y = 0; y < Bounds.Height + step; y += step)
            {
                for (double x = 0; x < Bounds.Width + step; x += step)
                {
                    // Opacity fades from left to right, from 36 at x = 0 to 6 at the right edge;
                    // e.g. for width 720 at x = 360 it is 36 - 15 = 21. Math.Max(1, width) avoids
                    // a division by zero on an empty control.
                    var alpha = (byte)Math.Max(0, 36 - 30 * x / Math.Max(1, Bounds.Width));
                    // Alpha drops below 3 only for tiles starting beyond about 1.1 times the
                    // width, so those tiles are skipped.
                    if (alpha < 3) continue;
                    var pen = new Pen(new SolidColorBrush(Color.FromArgb(alpha, 0xE2, 0xB1, 0x3C), 1), 1);
                    var c = new Point(x + 36, y + 36);

                    ctx.DrawRectangle(null, pen, new Rect(x + 18, y + 18, 36, 36));
                    // Moving the centre to the origin, rotating and moving it back turns the same
                    // 36-unit square into a diamond about the tile centre.
                    using (ctx.PushTransform(Matrix.CreateTranslation(-c.X, -c.Y)
                                             * Matrix.CreateRotation(Math.PI / 4)
                                             * Matrix.CreateTranslation(c.X, c.Y)))
                        ctx.DrawRectangle(null, pen, new Rect(x + 18, y + 18, 36, 36));
                    ctx.DrawEllipse(null, pen, c, 9, 9);
                }
            }
        }
    }

    /// نقطة شريط الخطوات: دائرة رقم/علامة + اسمٌ بجانبها.
    public class StepDot : StackPanel
    {
        public static readonly StyledProperty<int> NumberProperty =
            AvaloniaProperty.Register<StepDot, int>(nameof(Number));
        public static readonly StyledProperty<int> CurrentProperty =
            AvaloniaProperty.Register<StepDot, int>(nameof(Current));
        public static readonly StyledProperty<string?> TitleProperty =
            AvaloniaProperty.Register<StepDot, string?>(nameof(Title));

        /// <summary>
        /// Created once and kept as the panel's only two children; property changes restyle them in
        /// place.
        /// </summary>
        private readonly Border circle;
        private readonly TextBlock label;

        public int Number { get => GetValue(NumberProperty); set => SetValue(NumberProperty, value); }
        public int Current { get => GetValue(CurrentProperty); set => SetValue(CurrentProperty, value); }
        public string? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public StepDot()
        {
            circle = new Border {
                Width = 28, Height = 28, CornerRadius = new CornerRadius(14),
                BorderThickness = new Thickness(1.5),
            };
            label = new TextBlock { VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, FontSize = 13 };
            Orientation = Avalonia.Layout.Orientation.Horizontal;
            Spacing = 9;
            Children.Add(circle);
            Children.Add(label);
        }

        /// <summary>
        /// Restyles only when Number, Current or Title changes, so until one of them is assigned a
        /// non-default value the circle has no child.
        /// </summary>
        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property != NumberProperty && change.Property != CurrentProperty && change.Property != TitleProperty)
                return;
            // A step is done when its number is below Current and active when equal; e.g. with
            // Current 3, steps 1 and 2 show a check, step 3 gets the shadow ring, and step 4
            // onward stays neutral with its number.
            var done = Number < Current;
            var active = Number == Current;
            var gold = Brush.Parse("#14417E");
            circle.Background = done ? gold : Brushes.White;
            circle.BorderBrush = (done || active) ? gold : Brush.Parse("#E3E7EF");
            circle.BoxShadow = active ? BoxShadows.Parse("0 0 0 4 #E7EDF8") : default;
            // The circle's child is replaced on every relevant change, swapping between a check
            // Icon and a numbered TextBlock.
            circle.Child = done
                ? new Icon { Kind = "check", Width = 14, Height = 14, Foreground = Brushes.White, StrokeWidth = 2.4 }
                : new TextBlock {
                    Text = Number.ToString(), FontWeight = Avalonia.Media.FontWeight.Bold, FontSize = 12.5,
                    HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                    Foreground = active ? gold : Brush.Parse("#7A8498"),
                };
            label.Text = Title;
            label.FontWeight = active ? Avalonia.Media.FontWeight.Bold : Avalonia.Media.FontWeight.Medium;
            label.Foreground = active ? Brush.Parse("#0E1A2E") : Brush.Parse("#7A8498");
        }
    }

    /// حلقة تقدّم الدرجة (٠–١٠٠٪).
    public class ScoreRing : Control
    {
        /// <summary>
        /// Expected as a percentage; Render clamps it to 0–100, so values outside that range draw
        /// as empty or full.
        /// </summary>
        public static readonly StyledProperty<double> ValueProperty =
            AvaloniaProperty.Register<ScoreRing, double>(nameof(Value));
        public static readonly StyledProperty<IBrush?> StrokeProperty =
            AvaloniaProperty.Register<ScoreRing, IBrush?>(nameof(Stroke));

        static ScoreRing() => AffectsRender<ScoreRing>(ValueProperty, StrokeProperty);

        public ScoreRing() => FlowDirection = FlowDirection.LeftToRight;

        public double Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public IBrush? Stroke { get => GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }

        public override void Render(DrawingContext ctx)
        {
            const double t = 7;
            var r = Math.Min(Bounds.Width, Bounds.Height) / 2 - t / 2;
            var c = new Point(Bounds.Width / 2, Bounds.Height / 2);
            ctx.DrawEllipse(null, new Pen(Brush.Parse("#EEF1F6"), t), c, r, r);
            // Value is clamped and turned into a fraction; at zero only the background track is
            // drawn.
            var v = Math.Max(0, Math.Min(100, Value)) / 100.0;
            if (v <= 0) return;
            // Near-complete values draw a whole ellipse, because an arc whose end point meets its
            // start point would collapse instead of closing the ring.
            if (v >= 0.999)
            {
                ctx.DrawEllipse(null, new Pen(Stroke ?? Brushes.Green, t), c, r, r);
                return;
            }
            // The end angle is measured clockwise from the top, with sin for x and -cos for y;
            // e.g. Value 25 gives a = π/2 and p1 = (c.X + r, c.Y), the rightmost point.
            var a = v * Math.PI * 2;
            var p0 = new Point(c.X, c.Y - r);
            var p1 = new Point(c.X + r * Math.Sin(a), c.Y - r * Math.Cos(a));
            var g = new StreamGeometry();
            using (var gc = g.Open())
            {
                gc.BeginFigure(p0, false);
                // The large-arc flag is needed once more than half is filled, or the arc would
                // take the short way round.
                gc.ArcTo(p1, new Size(r, r), 0, v > 0.5, SweepDirection.Clockwise);
                gc.EndFigure(false);
            }
            ctx.DrawGeometry(null, new Pen(Stroke ?? Brushes.Green, t, lineCap: Avalonia.Media.PenLineCap.Round), g);
        }
    }

    /// شريط أجزاء الحقيبة النسبيّة — يحاكي «طول الشريط = الوزن».
    public class SegmentBar : Control
    {
        public static readonly StyledProperty<IReadOnlyList<(double weight, string color)>?> SegmentsProperty =
            AvaloniaProperty.Register<SegmentBar, IReadOnlyList<(double weight, string color)>?>(nameof(Segments));

        static SegmentBar() => AffectsRender<SegmentBar>(SegmentsProperty);

        public SegmentBar()
        {
            FlowDirection = FlowDirection.LeftToRight;
            // The default height of 10 gives a corner radius of 5 in Render, which always uses
            // half the actual height for pill-shaped ends.
            Height = 10;
        }

        public IReadOnlyList<(double weight, string color)>? Segments
        {
            get => GetValue(SegmentsProperty);
            set => SetValue(SegmentsProperty, value);
        }

        public override void Render(DrawingContext ctx)
        {
            var w = Bounds.Width;
            var h = Bounds.Height;
            var radius = h / 2;
            var box = new RoundedRect(new Rect(0, 0, w, h), radius);

            ctx.DrawRectangle(Brush.Parse("#EEF1F6"), null, box);

            var seg = Segments;
            // Negative weights count as zero in the total and are skipped when drawing, so they
            // take no width.
            var total = seg?.Sum(s => Math.Max(0, s.weight)) ?? 0;
            if (seg is null || total <= 0) return;

            // Clipping to the rounded box keeps the square-cornered segment rectangles inside the
            // pill shape.
            using (ctx.PushClip(box))
            {
                // Segments are laid out from the right edge leftwards, with the first one
                // rightmost; e.g. width 200 and weights 1 and 3 give a 50-wide rectangle at x
                // 150–200, then a 150-wide one at 0–150.
                var right = w;
                foreach (var (weight, color) in seg)
                {
                    if (weight <= 0) continue;
                    var sw = w * weight / total;
                    ctx.DrawRectangle(Brush.Parse(color), null, new Rect(right - sw, 0, sw, h));
                    right -= sw;
                }
            }
        }
    }

    /// إفلاتٌ لملفات PDF/صور.
    /// الاستخدام: <Border local:FileDrop.Command="{Binding AddCommand}" />
    public static class FileDrop
    {
        /// <summary>
        /// Attaching a command turns dropping on for that control; clearing it or setting a
        /// non-command value turns it off again.
        /// </summary>
        public static readonly AttachedProperty<ICommand?> CommandProperty =
            AvaloniaProperty.RegisterAttached<Control, ICommand?>("Command", typeof(FileDrop));
        public static ICommand? GetCommand(Control c) => c.GetValue(CommandProperty);
        public static void SetCommand(Control c, ICommand? v) => c.SetValue(CommandProperty, v);

        /// ملاحقات مسموحة مفصولة بفاصلة، فارغة = pdf + صور.
        public static readonly AttachedProperty<string?> ExtensionsProperty =
            AvaloniaProperty.RegisterAttached<Control, string?>("Extensions", typeof(FileDrop));
        public static string? GetExtensions(Control c) => c.GetValue(ExtensionsProperty);
        public static void SetExtensions(Control c, string? v) => c.SetValue(ExtensionsProperty, v);

        /// <summary>
        /// Default list used when the control has no Extensions value; entries are lowercase with a
        /// leading dot to match Path.GetExtension.
        /// </summary>
        private static readonly string[] Allowed = { ".pdf", ".jpg", ".jpeg", ".png", ".webp" };

        static FileDrop()
        {
            // Handlers are removed before being added, so setting the command again never
            // registers a handler twice.
            CommandProperty.Changed.AddClassHandler<Control>((c, e) =>
            {
                var on = e.NewValue is ICommand;
                DragDrop.SetAllowDrop(c, on);
                c.RemoveHandler(DragDrop.DragEnterEvent, OnOver);
                c.RemoveHandler(DragDrop.DragOverEvent, OnOver);
                c.RemoveHandler(DragDrop.DragLeaveEvent, OnLeave);
                c.RemoveHandler(DragDrop.DropEvent, OnDrop);
                if (!on) return;
                c.AddHandler(DragDrop.DragEnterEvent, OnOver);
                c.AddHandler(DragDrop.DragOverEvent, OnOver);
                c.AddHandler(DragDrop.DragLeaveEvent, OnLeave);
                c.AddHandler(DragDrop.DropEvent, OnDrop);
            });
        }

        /// <summary>
        /// A drag is accepted only if it carries files; text and other data are refused.
        /// </summary>
        private static bool HasFiles(DragEventArgs e) => e.Data.Contains(DataFormats.Files);

        /// <summary>
        /// Serves both DragEnter and DragOver. It marks the event handled, shows the copy effect
        /// for file drags and adds the dropping style class, which OnLeave and OnDrop remove.
        /// </summary>
        private static void OnOver(object? sender, DragEventArgs e)
        {
            if (sender is not Control c) return;
            e.Handled = true;
            if (!HasFiles(e)) { e.DragEffects = DragDropEffects.None; return; }
            e.DragEffects = DragDropEffects.Copy;
            c.Classes.Set("dropping", true);
        }

        private static void OnLeave(object? sender, DragEventArgs e)
        {
            if (sender is Control c) c.Classes.Set("dropping", false);
        }

        /// <summary>
        /// async void because it is an event handler; the per-file catch keeps one unreadable file
        /// from stopping the rest.
        /// </summary>
        private static async void OnDrop(object? sender, DragEventArgs e)
        {
            if (sender is not Control c) return;
            e.Handled = true;
            c.Classes.Set("dropping", false);

            var cmd = GetCommand(c);
            // Extensions are checked only here at drop time, not while hovering.
            var items = e.Data.GetFiles();
            if (cmd is null || items is null) return;

            var csv = GetExtensions(c);
            // Entries are trimmed and lowercased and must include the leading dot that
            // Path.GetExtension returns, e.g. ".pdf,.png".
            var allowed = !string.IsNullOrEmpty(csv)
                ? csv!.Split(',').Select(x => x.Trim().ToLowerInvariant()).ToArray()
                : Allowed;

            var files = new List<ViewModels.PickedFile>();
            foreach (var item in items)
            {
                // Folders and other storage items that are not files are skipped.
                if (item is not IStorageFile f) continue;
                if (!allowed.Contains(Path.GetExtension(f.Name).ToLowerInvariant())) continue;
                try
                {
                    // Each accepted file is read fully into a byte array, so the command receives
                    // contents rather than paths; a read failure drops just that file.
                    using var s = await f.OpenReadAsync();
                    using var ms = new MemoryStream();
                    await s.CopyToAsync(ms);
                    files.Add(new ViewModels.PickedFile(f.Name, ms.ToArray()));
                }
                catch { }
            }

            // The command runs once with the whole list, and only if at least one file passed
            // filtering and reading and CanExecute allows it.
            if (files.Count > 0 && cmd.CanExecute(files))
                cmd.Execute(files);
        }
    }
}
