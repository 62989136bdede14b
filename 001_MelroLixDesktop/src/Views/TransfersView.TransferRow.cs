/*
 * Builds in code the visual for one transfer in a list: a flat, full-width button whose content
 * stacks a header line (route and status badge), a trimmed note line and a details line. Displayed
 * values come from bindings against the row's DataContext, so one built tree follows whichever
 * item it is given. The brushes Line2 and Ink2 are looked up once, at build time, from the
 * application resources. Clicking runs the view model's open command with the item as its
 * parameter.
 */
using System;
using MelroLix.Desktop.Controls;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace MelroLix.Desktop.Views {
    public partial class TransfersView : global::Avalonia.Controls.UserControl {
        private static partial class TransferListRow {
            public static object Build(System.IServiceProvider? param) {
                var button = new Button {
                    Padding = new Thickness(14, 10, 14, 10),
                    Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                    BorderThickness = new Thickness(0, 1, 0, 0),
                    CornerRadius = new CornerRadius(0, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    FontWeight = FontWeight.Normal
                };
                // The as-cast gives null if the application, the resource or a brush is missing,
                // leaving the top border without a brush.
                button.BorderBrush = Application.Current?.FindResource("Line2") as IBrush;

                // The row's own DataContext is the transfer. The command is therefore read from
                // the DataContext of the nearest UserControl ancestor, the TransfersViewModel.
                button.Bind(Button.CommandProperty, new Binding("DataContext.OpenCommand") {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                });
                // A path-less binding resolves to the DataContext itself, so the command receives
                // the transfer object.
                button.Bind(Button.CommandParameterProperty, new Binding());

                var route = new TextBlock { FontWeight = FontWeight.Bold };
                // The route reads From, then a left arrow, then To, each run bound separately.
                route.Inlines!.Add(BoundRun("From", null));
                route.Inlines.Add(new Run("  ←  "));
                route.Inlines.Add(BoundRun("To", null));

                var badge = new StatusBadge();
                // The badge sits in the Auto column, taking its natural width while the Star
                // column gives the route the rest.
                Grid.SetColumn(badge, 1);
                badge.Bind(StatusBadge.StatusProperty, new Binding("Status"));

                var header = new Grid {
                    ColumnDefinitions = new ColumnDefinitions {
                        new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                    }
                };
                header.Children.Add(route);
                header.Children.Add(badge);

                // Ellipsis trimming keeps a long note on a single line instead of growing the row.
                var description = new TextBlock {
                    FontSize = 12,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                description.Bind(TextBlock.TextProperty, new Binding("Note"));
                description.Foreground = Application.Current?.FindResource("Ink2") as IBrush;

                var details = new TextBlock();
                details.Classes.Add("small");
                details.Inlines!.Add(BoundRun("No", null));
                details.Inlines.Add(new Run("  ·  "));
                details.Inlines.Add(BoundRun("Units", null));
                details.Inlines.Add(new Run(" قطعة  ·  "));
                // The format shows day/month and 24-hour time, without a year.
                details.Inlines.Add(BoundRun("SentAt", "{0:dd/MM HH:mm}"));

                var panel = new StackPanel { Spacing = 3 };
                panel.Children.Add(header);
                panel.Children.Add(description);
                panel.Children.Add(details);

                button.Content = panel;
                return button;
            }

            private static Run BoundRun(string path, string? stringFormat) {
                var run = new Run();
                // One-way, so the runs never write back; a null StringFormat leaves the value's
                // default text.
                run.Bind(Run.TextProperty, new Binding(path) { Mode = BindingMode.OneWay, StringFormat = stringFormat });
                return run;
            }
        }
    }
}
