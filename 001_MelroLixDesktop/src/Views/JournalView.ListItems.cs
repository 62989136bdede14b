/*
 * Builds the controls the journal screen uses for its list items: the horizontal month strip, each
 * month chip, the account, debit and credit line of a posted entry, and each trial-balance row.
 * Chips and trial rows read their data object once when they are built. Entry lines instead bind
 * to Account, Debit and Credit on whatever item they display.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

/// <summary>The month strip, the read-only lines of an entry and the trial-balance rows.</summary>
public partial class JournalView
{
    private static Panel BuildPeriodsPanel() => new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };

    /// <summary>One month chip: a selected chip has the primary border; a click opens that month.</summary>
    private static Control BuildPeriodChip(PeriodChip chip, INameScope _)
    {
        // The chip itself is the command parameter, so PickMonthCommand learns which month was
        // clicked.
        var button = new Button { Padding = new Thickness(12, 6), CornerRadius = new CornerRadius(10), CommandParameter = chip };
        // Inside the item the DataContext is the chip, so the command is looked up on the
        // DataContext of the nearest UserControl ancestor.
        button.Bind(Button.CommandProperty, new Binding("DataContext.PickMonthCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        button.BorderBrush = Resource("Primary") as IBrush;
        // Every chip gets the primary brush, but only a selected chip has a border thick enough to
        // show it.
        button.BorderThickness = chip.Selected ? new Thickness(2) : new Thickness(0);
        var icon = new Icon { Kind = chip.Icon, Width = 14, Height = 14 };
        var texts = new StackPanel();
        texts.Children.Add(new TextBlock { Text = chip.Label, FontWeight = FontWeight.SemiBold });
        texts.Children.Add(new TextBlock { Text = chip.Sub, Classes = { "small" } });
        button.Content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children = { icon, texts } };
        return button;
    }

    /// <summary>One line of a posted entry: account, debit, credit.</summary>
    private static Control BuildEntryLine()
    {
        // The two fixed 110-wide columns keep debit and credit aligned from one line to the next.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,110,110"), Margin = new Thickness(12, 0, 0, 0) };
        var account = new TextBlock { Classes = { "small" }, TextTrimming = TextTrimming.CharacterEllipsis };
        account.Bind(TextBlock.TextProperty, new Binding("Account"));
        grid.Children.Add(account);
        // Left-to-right flow keeps digits and signs in order inside the right-to-left screen, and
        // right alignment lines up the ends of the amounts.
        var debit = new TextBlock { FlowDirection = FlowDirection.LeftToRight, HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(debit, 1);
        debit.Bind(TextBlock.TextProperty, new Binding("Debit"));
        grid.Children.Add(debit);
        var credit = new TextBlock { FlowDirection = FlowDirection.LeftToRight, HorizontalAlignment = HorizontalAlignment.Right };
        Grid.SetColumn(credit, 2);
        credit.Bind(TextBlock.TextProperty, new Binding("Credit"));
        grid.Children.Add(credit);
        return grid;
    }

    /// <summary>One trial-balance account, in the card's "*,95,95" columns.</summary>
    private static Control BuildTrialRow(TrialRow row, INameScope _)
    {
        // The texts are taken from row when the row is built, not bound, so they do not follow
        // later changes to it.
        var grid = new Grid { Classes = { "tr" }, ColumnDefinitions = new ColumnDefinitions("*,95,95"), MinHeight = 32 };
        grid.Children.Add(new TextBlock { Text = row.Code + " · " + row.Name, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0), TextTrimming = TextTrimming.CharacterEllipsis });
        grid.Children.Add(Amount(row.Debit, 1));
        grid.Children.Add(Amount(row.Credit, 2));
        return grid;
    }

    private static TextBlock Amount(decimal value, int column)
    {
        // A zero amount shows as an empty cell, so a row with debit 1500 and credit 0 shows only
        // its debit.
        var cell = new TextBlock { Text = value == 0 ? "" : Services.Fmt.Amount(value), FlowDirection = FlowDirection.LeftToRight,
            HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
        Grid.SetColumn(cell, column);
        return cell;
    }
}
