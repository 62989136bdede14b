using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace MelroLix.Desktop.Controls
{
    /// <summary>
    /// Outline icon paths by kind, drawn in a 24×24 box. Only one is held here; a kind with no
    /// path draws nothing (a blank placeholder). Screens may add their own (AgreementsViewModel).
    /// </summary>
    public static class IconData
    {
        public static readonly Dictionary<string, string> Paths = new()
        {
            ["x"] = "M6 6L18 18M18 6L6 18",
        };
    }

    /// <summary>An outline icon: strokes IconData.Paths[Kind] in the foreground colour.</summary>
    public class Icon : Control
    {
        public static readonly StyledProperty<string?> KindProperty =
            AvaloniaProperty.Register<Icon, string?>(nameof(Kind));

        /// Inherits like text colour, so an icon in a button takes the button's colour.
        public static readonly StyledProperty<IBrush?> ForegroundProperty =
            TextElement.ForegroundProperty.AddOwner<Icon>();

        public static readonly StyledProperty<double> StrokeWidthProperty =
            AvaloniaProperty.Register<Icon, double>(nameof(StrokeWidth), 2.0);

        private static readonly Dictionary<string, Geometry> Parsed = new();

        static Icon() => AffectsRender<Icon>(KindProperty, ForegroundProperty, StrokeWidthProperty);

        public Icon() => FlowDirection = FlowDirection.LeftToRight;

        public string? Kind { get => GetValue(KindProperty); set => SetValue(KindProperty, value); }
        public IBrush? Foreground { get => GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public double StrokeWidth { get => GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }

        protected override Size MeasureOverride(Size availableSize) => new(16, 16);

        public override void Render(DrawingContext ctx)
        {
            if (Kind is not { } kind || !IconData.Paths.TryGetValue(kind, out var data)) return;
            if (!Parsed.TryGetValue(data, out var g)) Parsed[data] = g = Geometry.Parse(data);
            // The 24-unit box is scaled to the shorter side and centred; the stroke is given in
            // box units, so it thins with the icon.
            var s = Math.Min(Bounds.Width, Bounds.Height) / 24.0;
            if (s <= 0) return;
            var pen = new Pen(Foreground ?? Brushes.Black, StrokeWidth, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
            using (ctx.PushTransform(Matrix.CreateScale(s, s)
                                     * Matrix.CreateTranslation((Bounds.Width - 24 * s) / 2, (Bounds.Height - 24 * s) / 2)))
                ctx.DrawGeometry(null, pen, g);
        }
    }
}
