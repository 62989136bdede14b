using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace MelroLix.Desktop.Controls
{
    /// <summary>
    /// A slippy map with a draggable marker and its attendance circle (map picker). The marker
    /// position is two-way: clicking or dragging moves it. Tiles and drawing come with the
    /// cameras issue.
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

        /// <summary>Brings the marker back to the centre of the view.</summary>
        public void Recenter() => throw new NotImplementedException();
    }
}
