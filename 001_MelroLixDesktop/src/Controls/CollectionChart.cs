/*
 * Draws a bar chart from Points, a list of (month, due, collected) values; setting Points triggers
 * a redraw because the property is registered with AffectsRender. Render reserves a 20-unit strip
 * at the bottom for labels, splits the width into one equal slot per point, and scales every bar
 * against the largest due or collected value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace MelroLix.Desktop.Controls
{
    /// <summary>
    /// Monthly collection: for each month a pale bar for what was due and a solid bar for what was
    /// collected, on one scale, with the month name under them.
    /// </summary>
    public class CollectionChart : Control
    {
        public static readonly StyledProperty<IReadOnlyList<(string Month, decimal Due, decimal Collected)>?> PointsProperty =
            AvaloniaProperty.Register<CollectionChart, IReadOnlyList<(string Month, decimal Due, decimal Collected)>?>(nameof(Points));

        static CollectionChart() => AffectsRender<CollectionChart>(PointsProperty);

        public CollectionChart()
        {
            // The months run left to right, oldest first, whatever the interface direction.
            FlowDirection = FlowDirection.LeftToRight;
            MinHeight = 180;
        }

        public IReadOnlyList<(string Month, decimal Due, decimal Collected)>? Points
        {
            get => GetValue(PointsProperty);
            set => SetValue(PointsProperty, value);
        }

        public override void Render(DrawingContext ctx)
        {
            var pts = Points;
            const double labelH = 20;
            var w = Bounds.Width;
            var h = Bounds.Height - labelH;
            ctx.DrawLine(new Pen(Brush.Parse("#E3E7EF"), 1), new Point(0, h), new Point(w, h));
            // The baseline is drawn before this return, so an empty chart or one too short for
            // bars still shows its axis.
            if (pts is null || pts.Count == 0 || h <= 0) return;

            var max = pts.Max(p => Math.Max(p.Due, p.Collected));
            // When every value is zero, dividing by 1 keeps all bars at zero height instead of
            // dividing by zero.
            if (max <= 0) max = 1;
            var slot = w / pts.Count;
            // A bar is a third of its slot, capped at 18: width 600 with 12 points gives slot 50
            // and bar 16.7.
            var bar = Math.Min(18, slot / 3);
            var due = Brush.Parse("#E7EDF8");
            var got = Brush.Parse("#14417E");
            var muted = Brush.Parse("#7A8498");
            for (int i = 0; i < pts.Count; i++)
            {
                var (month, d, c) = pts[i];
                // The due bar ends 1 unit left of the slot centre and the collected bar starts 1
                // unit right of it; with slot 50 and i = 2, mid is 125.
                var mid = slot * i + slot / 2;
                // Height is the value's share of the maximum: max 1000, due 500 and h 160 give 80.
                var dh = (double)(d / max) * h;
                var ch = (double)(c / max) * h;
                ctx.DrawRectangle(due, null, new RoundedRect(new Rect(mid - bar - 1, h - dh, bar, dh), 3, 3, 0, 0));
                ctx.DrawRectangle(got, null, new RoundedRect(new Rect(mid + 1, h - ch, bar, ch), 3, 3, 0, 0));
                var text = new FormattedText(month, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    Typeface.Default, 11, muted);
                ctx.DrawText(text, new Point(mid - text.Width / 2, h + 4));
            }
        }
    }
}
