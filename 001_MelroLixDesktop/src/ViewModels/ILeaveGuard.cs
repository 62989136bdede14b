using System.Threading.Tasks;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// A page with unsaved work. When the shell leaves it, a page that asks gets the leave prompt
/// (keep or discard); any other guard is kept quietly.
/// </summary>
public interface ILeaveGuard
{
    bool AskOnLeave { get; }
    /// <summary>Saves the work; false when it could not be saved.</summary>
    Task<bool> KeepAsync();
    Task DiscardAsync();
}
