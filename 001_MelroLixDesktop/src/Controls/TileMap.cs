using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.Controls
{
    /// <summary>
    /// A slippy map with a draggable marker and its attendance circle (map picker). The marker
    /// position is two-way: clicking or dragging moves it. Tiles (256 px, web mercator) come from
    /// the map address in the settings ({MapBase}/tiles/z/x/y.png); a tile not there yet is drawn blank.
    /// Dragging the map pans it, the wheel zooms.
    /// </summary>
    public class TileMap : Control
    {
        public static readonly StyledProperty<double> MarkerLatProperty =
            AvaloniaProperty.Register<TileMap, double>(nameof(MarkerLat), defaultBindingMode: BindingMode.TwoWay);
        public static readonly StyledProperty<double> MarkerLngProperty =
            AvaloniaProperty.Register<TileMap, double>(nameof(MarkerLng), defaultBindingMode: BindingMode.TwoWay);
        public static readonly StyledProperty<int> ZoomProperty =
            AvaloniaProperty.Register<TileMap, int>(nameof(Zoom), 16, defaultBindingMode: BindingMode.TwoWay);
        public static readonly StyledProperty<double> RadiusMetersProperty =
            AvaloniaProperty.Register<TileMap, double>(nameof(RadiusMeters));

        public double MarkerLat { get => GetValue(MarkerLatProperty); set => SetValue(MarkerLatProperty, value); }
        public double MarkerLng { get => GetValue(MarkerLngProperty); set => SetValue(MarkerLngProperty, value); }
        public int Zoom { get => GetValue(ZoomProperty); set => SetValue(ZoomProperty, value); }
        public double RadiusMeters { get => GetValue(RadiusMetersProperty); set => SetValue(RadiusMetersProperty, value); }

        static TileMap()
        {
            AffectsRender<TileMap>(MarkerLatProperty, MarkerLngProperty, ZoomProperty, RadiusMetersProperty);
            ClipToBoundsProperty.OverrideDefaultValue<TileMap>(true);
        }

        // A map is not mirrored in a right-to-left window: east stays on the right.
        public TileMap() => FlowDirection = FlowDirection.LeftToRight;

        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };
        private readonly Dictionary<(int Z, int X, int Y), Bitmap?> tiles = new();
        private readonly string tileBase = AppSettings.Load().MapBase();
        private double centerLat, centerLng;
        private bool fromPointer, dragMarker, moved;
        private Point pressAt, lastAt;

        /// <summary>The map's centre, in degrees; it follows the marker until the map is panned.</summary>
        public (double Lat, double Lng) Center => (centerLat, centerLng);

        /// <summary>Brings the marker back to the centre of the view.</summary>
        public void Recenter()
        {
            (centerLat, centerLng) = (MarkerLat, MarkerLng);
            InvalidateVisual();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // A marker moved from outside (typed coordinates, a search hit) is brought into view.
            if ((change.Property == MarkerLatProperty || change.Property == MarkerLngProperty) && !fromPointer) Recenter();
        }

        private double Scale => 256 * Math.Pow(2, Zoom);
        private Point World(double lat, double lng)
        {
            var s = Math.Sin(Math.Clamp(lat, -85, 85) * Math.PI / 180);
            return new Point((lng + 180) / 360 * Scale, (0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI)) * Scale);
        }
        private (double Lat, double Lng) LatLng(Point w) =>
            (Math.Atan(Math.Sinh(Math.PI * (1 - 2 * w.Y / Scale))) * 180 / Math.PI, w.X / Scale * 360 - 180);
        private Point Origin => World(centerLat, centerLng) - new Point(Bounds.Width / 2, Bounds.Height / 2);
        private Point Screen(double lat, double lng) => World(lat, lng) - Origin;

        public override void Render(DrawingContext ctx)
        {
            ctx.FillRectangle(new SolidColorBrush(Color.Parse("#EEF1F6")), new Rect(Bounds.Size));
            var o = Origin;
            int n = 1 << Zoom;
            for (var ty = (int)Math.Floor(o.Y / 256); ty * 256 < o.Y + Bounds.Height; ty++)
                for (var tx = (int)Math.Floor(o.X / 256); tx * 256 < o.X + Bounds.Width; tx++)
                {
                    if (ty < 0 || ty >= n) continue;
                    var rect = new Rect(tx * 256 - o.X, ty * 256 - o.Y, 256, 256);
                    if (Tile(Zoom, ((tx % n) + n) % n, ty) is { } bmp) ctx.DrawImage(bmp, rect);
                }

            var m = Screen(MarkerLat, MarkerLng);
            var metersPerPx = 156543.03392 * Math.Cos(MarkerLat * Math.PI / 180) / n;
            var r = RadiusMeters / Math.Max(metersPerPx, 1e-9);
            ctx.DrawEllipse(new SolidColorBrush(Color.Parse("#14417E"), 0.15), new Pen(new SolidColorBrush(Color.Parse("#14417E")), 2), m, r, r);
            ctx.DrawEllipse(new SolidColorBrush(Color.Parse("#CF3A2C")), new Pen(Brushes.White, 3), m, 9, 9);
        }

        /// <summary>The tile's picture once fetched; the first ask starts the fetch and redraws when it is there.</summary>
        private Bitmap? Tile(int z, int x, int y)
        {
            if (tiles.TryGetValue((z, x, y), out var bmp)) return bmp;
            tiles[(z, x, y)] = null;
            _ = FetchAsync(z, x, y);
            return null;
        }

        private async System.Threading.Tasks.Task FetchAsync(int z, int x, int y)
        {
            try
            {
                var bytes = await Http.GetByteArrayAsync($"{tileBase}/tiles/{z}/{x}/{y}.png");
                Dispatcher.UIThread.Post(() => { tiles[(z, x, y)] = new Bitmap(new MemoryStream(bytes)); InvalidateVisual(); });
            }
            catch { /* no tile host: the map stays blank under the marker */ }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            pressAt = lastAt = e.GetPosition(this);
            var m = Screen(MarkerLat, MarkerLng);
            dragMarker = Math.Abs(pressAt.X - m.X) < 14 && Math.Abs(pressAt.Y - m.Y) < 14;
            moved = false;
            e.Pointer.Capture(this);
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
            var p = e.GetPosition(this);
            if (!moved && Math.Abs(p.X - pressAt.X) + Math.Abs(p.Y - pressAt.Y) < 4) return;
            moved = true;
            if (dragMarker) MoveMarker(p);
            else
            {
                (centerLat, centerLng) = LatLng(World(centerLat, centerLng) - (p - lastAt));
                InvalidateVisual();
            }
            lastAt = p;
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            e.Pointer.Capture(null);
            if (!moved) MoveMarker(e.GetPosition(this));
        }

        protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
        {
            base.OnPointerWheelChanged(e);
            Zoom = Math.Clamp(Zoom + (e.Delta.Y > 0 ? 1 : -1), 3, 19);
            e.Handled = true;
        }

        /// <summary>Puts the marker on that point of the view (a click or a drag).</summary>
        public void MoveMarker(Point p)
        {
            var (lat, lng) = LatLng(Origin + p);
            fromPointer = true;
            try { MarkerLat = Math.Round(lat, 6); MarkerLng = Math.Round(lng, 6); }
            finally { fromPointer = false; }
        }
    }
}
