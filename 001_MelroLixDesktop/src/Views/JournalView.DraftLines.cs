/*
 * Builds, in code, the visual row for one draft journal line: an account picker, debit and credit
 * boxes and a remove button. Row fields bind to the row's own data context, while the account list
 * comes from the enclosing UserControl's DataContext; BuildAccountItem renders each listed account
 * as bold code, separator, then name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
namespace MelroLix.Desktop.Views{public partial class JournalView:UserControl{

private static Control BuildDraftLineRow()
{
// Account column takes remaining width, debit and credit get 150 each, and the button sizes to
// content.
var grid=new Grid{ColumnDefinitions=new ColumnDefinitions("*,150,150,Auto"),Margin=new Thickness(0,0,0,6)};

var account=new ComboBox{PlaceholderText="الحساب",Margin=new Thickness(0,0,8,0),HorizontalAlignment=Avalonia.Layout.HorizontalAlignment.Stretch,ItemTemplate=new FuncDataTemplate<LedgerAccountDto>((item,scope)=>BuildAccountItem())};
// Found via the nearest ancestor UserControl, so every row shares one account list.
account.Bind(ItemsControl.ItemsSourceProperty,new Binding("DataContext.Accounts"){RelativeSource=new RelativeSource(RelativeSourceMode.FindAncestor){AncestorType=typeof(UserControl)}});
account.Bind(SelectingItemsControl.SelectedItemProperty,new Binding("Account"));
grid.Children.Add(account);

// Left-to-right keeps typed amounts in digit order whatever the surrounding flow direction.
var debit=new TextBox{Watermark="مدين",FlowDirection=FlowDirection.LeftToRight,Margin=new Thickness(0,0,8,0)};
Grid.SetColumn(debit,1);
debit.Bind(TextBox.TextProperty,new Binding("Debit"));
grid.Children.Add(debit);

var credit=new TextBox{Watermark="دائن",FlowDirection=FlowDirection.LeftToRight,Margin=new Thickness(0,0,8,0)};
Grid.SetColumn(credit,2);
credit.Bind(TextBox.TextProperty,new Binding("Credit"));
grid.Children.Add(credit);

var remove=new Button{Content=new Icon{Kind="x",Width=14,Height=14}};
Grid.SetColumn(remove,3);
remove.Classes.Add("square");
// Removal is delegated to the row's own RemoveCommand.
remove.Bind(Button.CommandProperty,new Binding("RemoveCommand"));
grid.Children.Add(remove);

return grid;
}

private static Control BuildAccountItem()
{
var text=new TextBlock();
var code=new Run{FontWeight=FontWeight.Bold};
// One-way because items only display account fields.
code.Bind(Run.TextProperty,new Binding("Code"){Mode=BindingMode.OneWay});
text.Inlines.Add(code);
text.Inlines.Add(new Run{Text="  ·  "});
var name=new Run();
name.Bind(Run.TextProperty,new Binding("Name"){Mode=BindingMode.OneWay});
text.Inlines.Add(name);
return text;
}}}
