using Avalonia.Controls;
namespace MelroLix.Desktop.Views;
public partial class AttendanceView : UserControl { public AttendanceView() { InitializeComponent(); } }
