/*
 * Builds, in code, the controls for the view's item templates: two minute text blocks and two list
 * rows. Each Build method ignores its service provider, creates a fresh control tree and binds it
 * to the data context it is placed under. Each item must therefore expose the bound names, such as
 * Kind, Name, Address and RetryCommand.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class ShopsSetupView : UserControl
{
	private partial class ItemBuilders
	{
		public static object BuildBeforeMinutesText(IServiceProvider serviceProvider)
		{
			var amount = new TextBlock();
			// With no path, the binding uses the data context itself and shows it followed by a
			// fixed suffix. BuildAfterMinutesText repeats this exactly.
			amount.Bind(TextBlock.TextProperty, new Binding { StringFormat = "{0} د" });
			return amount;
		}

		public static object BuildAfterMinutesText(IServiceProvider serviceProvider)
		{
			var amount = new TextBlock();
			amount.Bind(TextBlock.TextProperty, new Binding { StringFormat = "{0} د" });
			return amount;
		}

		public static object BuildAddressRow(IServiceProvider serviceProvider)
		{
			// The Auto column fits the icon and the star column takes the remaining width, so long
			// addresses wrap instead of widening the row.
			var grid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions("Auto,*"),
				Margin = new Thickness(0, 5, 0, 5)
			};

			// Top alignment plus the small top margin keeps the icon level with the name line when
			// the address wraps.
			var icon = new Icon
			{
				Width = 16,
				Height = 16,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 1, 0, 0)
			};
			icon.Bind(Icon.KindProperty, new Binding("Kind"));
			icon.Bind(Icon.ForegroundProperty, new Binding("Foreground"));
			grid.Children.Add(icon);

			var details = new StackPanel
			{
				Margin = new Thickness(9, 0, 0, 0)
			};
			// Without this the panel stays in column 0 and overlaps the icon.
			Grid.SetColumn(details, 1);
			grid.Children.Add(details);

			var name = new TextBlock
			{
				FontWeight = FontWeight.Bold,
				FontSize = 12.5
			};
			name.Bind(TextBlock.TextProperty, new Binding("Name"));
			details.Children.Add(name);

			var address = new TextBlock
			{
				TextWrapping = TextWrapping.Wrap
			};
			address.Bind(TextBlock.TextProperty, new Binding("Address"));
			// The size comes from styles that target the small class; none is set here.
			address.Classes.Add("small");
			details.Children.Add(address);

			return grid;
		}

		public static object BuildQueueRow(IServiceProvider serviceProvider)
		{
			// When the button is hidden, the third Auto column collapses to zero width, and the
			// details fill the row.
			var grid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
				Margin = new Thickness(0, 5, 0, 5)
			};

			var icon = new Icon
			{
				Width = 15,
				Height = 15,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 2, 0, 0)
			};
			icon.Bind(Icon.KindProperty, new Binding("Icon"));
			icon.Bind(Icon.ForegroundProperty, new Binding("Color"));
			grid.Children.Add(icon);

			var details = new StackPanel
			{
				Margin = new Thickness(8, 0, 8, 0)
			};
			Grid.SetColumn(details, 1);
			grid.Children.Add(details);

			var name = new TextBlock
			{
				FontWeight = FontWeight.SemiBold,
				FontSize = 12.5
			};
			name.Bind(TextBlock.TextProperty, new Binding("Title"));
			details.Children.Add(name);

			var address = new TextBlock
			{
				TextWrapping = TextWrapping.Wrap
			};
			address.Bind(TextBlock.TextProperty, new Binding("Meta"));
			address.Classes.Add("small");
			details.Children.Add(address);

			var retryButton = new Button();
			Grid.SetColumn(retryButton, 2);
			retryButton.Classes.Add("square");
			retryButton.Bind(Visual.IsVisibleProperty, new Binding("CanRetry"));
			retryButton.Bind(Button.CommandProperty, new Binding("RetryCommand"));
			// The kind is fixed rather than bound, so every row shows the same glyph.
			retryButton.Content = new Icon
			{
				Kind = "refresh-cw",
				Width = 13,
				Height = 13
			};
			grid.Children.Add(retryButton);

			return grid;
		}
	}
}
